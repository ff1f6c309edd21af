/*
 * Provides the directory separator as a string in gslash, and lets a 32-bit process on 64-bit
 * Windows switch WOW64 file system redirection off and back on; in any other combination both
 * calls do nothing.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
namespace BelneLio
{
    public class Fix64Redirection
    {
        public static string gslash;
        static Fix64Redirection()
        {
            gslash = Path.DirectorySeparatorChar.ToString();            
        }

  
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
        /// <summary>
        /// Holds the value that Disable hands back for Restore, so the two calls must be paired;
        /// every caller shares this one static slot.
        /// </summary>
        static IntPtr ptr = new IntPtr();

        public static void DisableRedirection()
        {
            if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
                Wow64DisableWow64FsRedirection(ref ptr);
        }
        public static void RestoreRedirection()
        {
            if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
                Wow64RevertWow64FsRedirection(ptr);
        }
    }
}
