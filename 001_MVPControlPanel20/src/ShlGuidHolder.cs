using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace MVPControlPanel20
{
    /// <summary>
    /// Holds the Windows shell's ShellLink class and interface, to read where a shortcut (.lnk)
    /// points.
    /// </summary>
    public static class ShlGuidHolder
    {
        private const int c_maxPath = 260;
        private const int c_stgmRead = 0;

        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        private class ShellLink
        {
        }

        /// <summary>
        /// Only GetPath, the interface's first method, is declared; the later ones are not called.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
        }

        public static string ResolveShortcut(string shortcutPath)
        {
            ShellLink link = new ShellLink();
            ((IPersistFile)link).Load(shortcutPath, c_stgmRead);
            StringBuilder target = new StringBuilder(c_maxPath);
            ((IShellLinkW)link).GetPath(target, target.Capacity, IntPtr.Zero, 0);
            return target.ToString();
        }
    }
}
