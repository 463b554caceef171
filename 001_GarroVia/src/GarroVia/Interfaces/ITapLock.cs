using System;

namespace GarroVia.Interfaces
{

    /// <summary>
    /// A page that implements this can guard its tap handlers so only one runs at a time, with no
    /// thread synchronisation involved.
    /// </summary>
    public interface ITapLock
    {
        TapLockVars TapLockVars { get; set; }
    }


    public class TapLockVars
    {
        public bool Locked;
    }

    public class TapLockException : Exception
    {
        public TapLockException(string message) : base(message) { }
    }

    public static class TapLockExtensions
    {
        /// <summary>
        /// Returns false without changing anything if the lock is already held; the state object is
        /// created lazily on first use.
        /// </summary>
        public static bool AcquireTapLock(this ITapLock iface)
        {
            if (iface.TapLockVars == null) iface.TapLockVars = new TapLockVars();

            // if already locked, return false
            if (iface.TapLockVars.Locked) return false;

            // else acquire lock and return true
            iface.TapLockVars.Locked = true;
            return true;
        }

        /// <summary>
        /// Throws TapLockException if the lock is not held, so calling this twice in a row fails on
        /// the second call.
        /// </summary>
        public static void ReleaseTapLock(this ITapLock iface)
        {
            // if another one has taken the lock, don't try to release it
            if (!(iface.TapLockVars.Locked)) throw new TapLockException("Tried to release a lock that wasn't acquired");

            // mark lock as free
            iface.TapLockVars.Locked = false;
        }
    }
}
