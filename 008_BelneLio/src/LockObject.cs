/*
 * Holds five process-wide static lock objects, created once; any code that locks the same field
 * runs one thread at a time.
 */
namespace BelneLio
{
    public class LockObject
    {
        public static readonly object _locker = new object();
        public static readonly object _queulocker = new object();
        public static readonly object _loglocker = new object();
        public static readonly object _hocrlocker = new object();
        public static readonly object _hocrQueuLocker = new object();
    }
}
