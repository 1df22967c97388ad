using System.IO;
using System.Linq;
using System.Xml.Linq;
using common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The control panel's languages: the stored choice and the dictionaries it switches among.
    /// </summary>
    public class LanguageTests
    {
        public LanguageTests()
        {
            TestEnvironment.EnsureInstalled();
        }

        [Fact]
        public void TheStoredLanguageChoiceIsTheOneUsed()
        {
            CommunicatingWithServerBGWorker worker = new CommunicatingWithServerBGWorker(null);
            utils.setRegistryString("UserChoiceCulture", "de-DE");
            Assert.Equal("German", worker.SelectedLanguage());
            utils.setRegistryString("UserChoiceCulture", "zh-CHT");
            Assert.Equal("Traditional Chinese", worker.SelectedLanguage());
            // Puts back en-US so the choice doesn't carry over to other tests through the
            // registry.
            utils.setRegistryString("UserChoiceCulture", "en-US");
        }

        [Fact]
        public void EveryLanguageDictionaryNamesItselfAndHoldsEveryKey()
        {
            // x:Key lives in the XAML namespace; without it Attribute finds nothing and every key
            // would be null.
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            string folder = Path.Combine(TestEnvironment.RepositoryRoot, "001_MVPControlPanel20", "src", "LanguageResources");
            string[] englishKeys = null;
            string[] languages = { "en-US", "zh-CHT", "zh-CHS", "ja-JP", "fr-FR", "de-DE", "ru-RU", "es-ES" };
            foreach (string language in languages)
            {
                XDocument dictionary = XDocument.Load(Path.Combine(folder, language, "LocalizationDictionary." + language + ".xaml"));
                // ToDictionary throws on a repeated key or an element with no x:Key, so either
                // fails the test.
                var entries = dictionary.Root.Elements().ToDictionary(e => (string)e.Attribute(x + "Key"), e => e.Value);
                Assert.Equal("Loc-" + language, entries["ResourceDictionaryName"]);
                Assert.DoesNotContain(entries.Values, string.IsNullOrWhiteSpace);
                // en-US comes first in the array, so its sorted keys are the set every other
                // language must match.
                englishKeys = englishKeys ?? entries.Keys.OrderBy(k => k).ToArray();
                Assert.Equal(englishKeys, entries.Keys.OrderBy(k => k));
            }
        }
    }
}
