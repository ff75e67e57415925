/*
 * Finds the top-level windows that belong to processes with a given name and whose window class
 * name contains a given text. GetWindowHandles first takes the list of matching processes.
 * EnumWindows then calls the callback once for each top-level window. The callback finds the
 * window's owning process id and checks the class name. Matching handles collect in a list that is
 * returned after enumeration ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Resto.Front.Api.PellaDex.Core
{
    public static class Win32
    {
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        public static List<IntPtr> GetWindowHandles(string processName, string className)
        {
            var handleList = new List<IntPtr>();
            
            // The process list is taken once, before enumeration. A process started after this
            // point is not matched, and if no process matches, the result is empty.
            var processes = Process.GetProcessesByName(processName);

            EnumWindows(delegate (IntPtr hWnd, IntPtr lParam)
            {
                GetWindowThreadProcessId(hWnd, out var processId);
                var proc = processes.FirstOrDefault(p => p.Id == processId);

                if (proc != null)
                {
                    // A 256-character buffer truncates longer class names. The substring test is
                    // case-sensitive, and an empty className matches every window of the process.
                    var buff = new StringBuilder(256);
                    GetClassName(hWnd, buff, buff.Capacity);

                    if (buff.ToString().Contains(className))
                        handleList.Add(hWnd);
                }

                // Returning true tells EnumWindows to keep going, so every top-level window is
                // visited.
                return true;
            }, IntPtr.Zero);

            return handleList;
        }
    }
}
