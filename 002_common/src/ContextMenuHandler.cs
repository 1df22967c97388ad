using System;
using System.Diagnostics;

namespace common
{
    public class ContextMenuHandler
    {
             /// <summary>
             /// Starts the command through cmd /c and returns without waiting. Start failures are
             /// swallowed, and the redirected output is never read.
             /// </summary>
             public static void ExecuteCommandSync(object command)
             {
                 try
                 {
                     ProcessStartInfo procStartInfo = new ProcessStartInfo("cmd", "/c " + command);
                     procStartInfo.RedirectStandardOutput = true;
                     procStartInfo.UseShellExecute = false;
                     procStartInfo.CreateNoWindow = true;

                     // Disposing the Process object leaves the started command running.
                     using (Process proc = new Process {StartInfo = procStartInfo})
                     {
                         proc.Start();
                     }
                 }
                 catch (Exception)
                 {
                 }
             }

             public  static void  removeContextMenu()
            {
                // Runs regsvr32 silently with /u, which unregisters the DLL.
                ExecuteCommandSync("regsvr32.exe /s /u VirtuContextMenuHandler.dll");
            }
            public static void addContextMenu()
            {
                // Runs regsvr32 silently with no /u switch, which registers the DLL.
                ExecuteCommandSync("regsvr32.exe /s VirtuContextMenuHandler.dll");
            }


    }
}
