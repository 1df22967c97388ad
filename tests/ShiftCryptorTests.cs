using common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ShiftCryptorTests
    {
        [Fact]
        public void EncryptedTextDecryptsBackForEveryShift()
        {
            const string key = "ABCD-1234-EFGH-5678";
            for (int shift = 1; shift < 15; shift++)
            {
                string stored = ShiftCryptor.encrypt(key, shift);
                // The stored text's first character is skipped; the rest must differ from the key
                // for every shift from 1 to 14.
                Assert.NotEqual(key, stored.Substring(1));
                Assert.Equal(key, ShiftCryptor.decrypt(stored));
            }
        }
    }
}
