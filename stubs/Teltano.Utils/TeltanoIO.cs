// Stand-in for Teltano.Utils.TeltanoIO: starts programs and opens files, folders and web pages
// with the system's own handler. A failure to open is ignored.
using System;
using System.Diagnostics;
using System.IO;

namespace Teltano.Utils
{
    public static class TeltanoIO
    {
        // The program's exit code when waited for, 0 when not, -1 when it is missing or won't start.
        public static int OpenEXE(string exe, string args, bool wait)
        {
            if (string.IsNullOrEmpty(exe) || !File.Exists(exe))
            {
                return -1;
            }
            try
            {
                using (Process p = Process.Start(new ProcessStartInfo(exe, args ?? "") { UseShellExecute = false }))
                {
                    if (!wait)
                    {
                        return 0;
                    }
                    p.WaitForExit();
                    return p.ExitCode;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        // sel: a file inside the folder to show selected (Windows Explorer only).
        public static void OpenFileOrFolder(string path, string sel = "")
        {
            if (!string.IsNullOrEmpty(sel) && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                Open("explorer.exe", "/select,\"" + Path.Combine(path, sel) + "\"");
            }
            else
            {
                Open(path, "");
            }
        }

        public static void OpenURL(string url)
        {
            Open(url, "");
        }

        private static void Open(string target, string args)
        {
            try
            {
                Process.Start(new ProcessStartInfo(target, args) { UseShellExecute = true })?.Dispose();
            }
            catch (Exception) { }
        }
    }
}
