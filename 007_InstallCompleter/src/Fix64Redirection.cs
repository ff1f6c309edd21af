/*
 * Turns Windows file system redirection off and back on, but only for a 32-bit process on a 64-bit
 * OS; elsewhere both calls do nothing. DisableRedirection must come first, because it stores in
 * ptr the value that RestoreRedirection hands back to the system.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace InstallCompleter
{
    public class Fix64Redirection
    {
        //  importing native functions

        //  exports from Kernel32

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        //  Globals
        
        public static string gslash = System.IO.Path.DirectorySeparatorChar.ToString();

        static IntPtr ptr = new IntPtr();

        //  Functions

        public static void DisableRedirection()
        {
            if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
            {
                Wow64DisableWow64FsRedirection(ref ptr);
            }
        }
        
        public static void RestoreRedirection()
        {
            if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
            {
                Wow64RevertWow64FsRedirection(ptr);
            }
        }
    }
}
