/*
 * Reads and writes a Windows INI file through the kernel32 private-profile functions, using their
 * wide-character forms. The path is made absolute once, because those functions look up a bare
 * file name in the Windows directory instead of the current one. Values are read into a fixed-size
 * buffer, and key and section lists come back as null-separated text that is split into arrays.
 * Writes and deletes all go through WritePrivateProfileStringW, where a null key removes a whole
 * section and a null value removes one key.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace common
{
    public class IniFile : IConfigFile
    {
        /// <summary>
        /// Buffer size in characters for every read; longer results are cut to fit by the API.
        /// </summary>
        public const int c_bufferSize = 32768;
        private string m_fullPathAndName;

        public IniFile(string path)
        {
            // Resolved against the current directory at construction, so later directory changes
            // do not affect it; an invalid path throws here.
            this.m_fullPathAndName = System.IO.Path.GetFullPath(path);
        }

        public string getValue(string sectionName, string keyName)
        {
            if (sectionName == null) throw new ArgumentNullException("sectionName");
            if (keyName == null) throw new ArgumentNullException("keyName");

            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(c_bufferSize);

            // Use Unicode API version so international characters are supported
            NativeMethods.GetPrivateProfileStringW(sectionName, keyName, @"", stringBuilder, c_bufferSize, m_fullPathAndName);

            // A missing key and a key with an empty value both come back as an empty string,
            // because the default passed is empty.
            return (stringBuilder.ToString());
        }

        public string[] GetKeyNames(string sectionName)
        {
            if (sectionName == null) throw new ArgumentNullException("sectionName");

            string[] keyNames;
            // The size passed to the API counts UTF-16 characters, the allocation counts bytes.
            IntPtr ptr = Marshal.AllocCoTaskMem(c_bufferSize * sizeof(char));
            try
            {
                // A null key name makes the API return every key name in the section; a missing
                // section or file gives a length of zero.
                int valLength = NativeMethods.GetPrivateProfileStringW(sectionName, null, null, ptr, c_bufferSize, m_fullPathAndName);

                keyNames = ConvertNullSeperatedStringToStringArray(ptr, valLength);
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
            }

            return keyNames;
        }

        public string[] GetSectionNames()
        {
            string[] sectionNames;
            // The size passed to the API counts UTF-16 characters, the allocation counts bytes.
            IntPtr ptr = Marshal.AllocCoTaskMem(c_bufferSize * sizeof(char));
            try
            {
                // Returns the section names as null-separated text, with the character count used
                // for splitting.
                int valLength = NativeMethods.GetPrivateProfileSectionNamesW(ptr, c_bufferSize, m_fullPathAndName);

                sectionNames = ConvertNullSeperatedStringToStringArray(ptr, valLength);
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
            }

            return sectionNames;
        }

        public void WriteValue(string sectionName, string keyName, string value)
        {
            if (sectionName == null) throw new ArgumentNullException("sectionName");
            if (keyName == null) throw new ArgumentNullException("keyName");
            if (value == null) throw new ArgumentNullException("value");

            WriteValueInternal(sectionName, keyName, value);
        }

        public void DeleteKey(string sectionName, string keyName)
        {
            if (sectionName == null) throw new ArgumentNullException("sectionName");
            if (keyName == null) throw new ArgumentNullException("keyName");

            WriteValueInternal(sectionName, keyName, null);
        }

        public void DeleteSection(string sectionName)
        {
            if (sectionName == null) throw new ArgumentNullException("sectionName");

            WriteValueInternal(sectionName, null, null);
        }

        private void WriteValueInternal(string sectionName, string keyName, string value)
        {
            if (!NativeMethods.WritePrivateProfileStringW(sectionName, keyName, value, this.m_fullPathAndName))
            {
                // The parameterless Win32Exception picks up the last Win32 error, which is kept
                // because that import sets SetLastError.
                throw new System.ComponentModel.Win32Exception();
            }
        }

        private static string[] ConvertNullSeperatedStringToStringArray(IntPtr ptr, int valLength)
        {
            string[] kvPairs;
            // Zero length gives an empty array instead of an array holding one empty string.
            if (valLength == 0)
            {
                kvPairs = new string[0];
            }
            else
            {
                // Drops the final separator before splitting; for example, when the API reports 4
                // for a, NUL, b, NUL, three characters are read and split into a and b.
                string[] tmp = Marshal.PtrToStringUni(ptr, valLength - 1).Split('\0');

                kvPairs = tmp;
            }

            return kvPairs;
        }

        /// <summary>
        /// Skips the runtime's per-call security stack walk for unmanaged code.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        private static class NativeMethods
        {
            /// <summary>
            /// CharSet.Unicode marshals strings as UTF-16, matching the W entry points.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern int GetPrivateProfileSectionNamesW(IntPtr lpszReturnBuffer,
                uint nSize, string lpFileName);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern uint GetPrivateProfileStringW(string lpAppName, string lpKeyName,
                string lpDefault, System.Text.StringBuilder lpReturnedString, int nSize,
                string lpFileName);
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern uint GetPrivateProfileStringW(string lpAppName, string lpKeyName,
                string lpDefault, [In, Out] char[] lpReturnedString, int nSize,
                string lpFileName);
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern int GetPrivateProfileStringW(string lpAppName, string lpKeyName,
                string lpDefault, IntPtr lpReturnedString, uint nSize, string lpFileName);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern int GetPrivateProfileIntW(string lpAppName, string lpKeyName,
                int lpDefault, string lpFileName);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern int GetPrivateProfileSectionW(string lpAppName,
                IntPtr lpReturnedString, uint nSize, string lpFileName);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool WritePrivateProfileStringW(string lpAppName,
                string lpKeyName, string lpString, string lpFileName);
        }
    }
}
