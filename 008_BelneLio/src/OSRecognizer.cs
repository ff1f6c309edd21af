/*
 * Reports whether Windows is a server edition by passing the OS_ANYSERVER constant to the shlwapi
 * IsOS function, which is imported by ordinal.
 */
using System.Runtime.InteropServices;
namespace BelneLio
{
  public class OSRecognizer
    {
        private const int OS_ANYSERVER = 29;
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]

        private static extern bool IsOS(int os);

        public static bool IsWindowsServer()
        {
            return IsOS(OS_ANYSERVER);
        }
    }
}
