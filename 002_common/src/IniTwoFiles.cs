/*
 * Layers two INI files: a father that holds defaults and a child that holds overrides. Reads try
 * the child first and fall back to the father, name lists merge both files, and every write or
 * delete goes only to the child, so this class never changes the father.
 */
using System;
using System.Linq;
using System.IO;

namespace common
{
    class IniTwoFiles : IConfigFile
    {
        /// <summary>
        /// An empty result means not found, so a child key set to an empty value falls through to
        /// the father.
        /// </summary>
        private static string DEFAULT_STRING = "";
        private IniFile fatherIni;
        private IniFile childIni;

        public IniTwoFiles(string fatherPath, string childePath)
        {
            fatherIni = new IniFile(fatherPath);
            childIni  = new IniFile(childePath);
        }

        public string getValue(string sectionName, string keyName)
        {
            string result = DEFAULT_STRING;

            // Look for param in child file:
            try
            {
                result = childIni.getValue(sectionName, keyName);
            }
            catch (Exception) { result = DEFAULT_STRING; }

            // Couldn't find entry in childFile, look in father:
            if (result.Equals(DEFAULT_STRING))
            {
                result = fatherIni.getValue(sectionName, keyName);
            }

            return result;
        }

        public string[] GetKeyNames(string sectionName)
        {
            string[] keysFromFather = null;
            string[] keysFromChild  = null;
            try
            {
                keysFromChild = childIni.GetKeyNames(sectionName);
            }
            catch (Exception) { }

            // Errors from the father file are not caught and reach the caller.
            keysFromFather = fatherIni.GetKeyNames(sectionName);

            // Union drops duplicates and keeps the father's names first, followed by names that
            // exist only in the child.
            string[] result = keysFromFather.Union(keysFromChild).ToArray();
            return result;
        }

        public string[] GetSectionNames()
        {
            string[] sectionsFromFather = null;
            string[] sectionsFromChild  = null;
            try{
                sectionsFromChild = childIni.GetSectionNames();
            }
            catch (Exception) { }

            sectionsFromFather = fatherIni.GetSectionNames();

            string[] result = sectionsFromFather.Union(sectionsFromChild).ToArray();
            return result;
        }

        public void WriteValue(string sectionName, string keyName, string value)
        {
            childIni.WriteValue(sectionName, keyName, value);
        }

        public void DeleteKey(string sectionName, string keyName)
        {
            childIni.DeleteKey(sectionName, keyName);
        }

        public void DeleteSection(string sectionName)
        {
            childIni.DeleteSection(sectionName);
        }

        /// <summary>
        /// The father must already exist; a missing child is created empty, and the returned
        /// FileStream is disposed so that the file is not left open.
        /// </summary>
        public static IniTwoFiles SafeFactory(string fatherFile, string childFile)
        {
            if (!File.Exists(fatherFile))
            {
                throw new Exception("Cannot find " + fatherFile + ".");
            }
            if (!File.Exists(childFile))
            {
                File.Create(childFile).Dispose();
            }
            return new IniTwoFiles(fatherFile, childFile);
        }
    }
}
