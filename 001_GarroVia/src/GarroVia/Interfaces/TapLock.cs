/*
 * Extension methods that guard against repeated taps with a Locked flag, which is read from
 * TapLockVars, changed and written back through the property. The first variant also lets a tap
 * through once three seconds have passed since the previous attempt; the second stays locked until
 * ReleaseTapLock is called.
 */
using System;

namespace GarroVia.Interfaces
{
    // Automatically unlock after 3 seconds
    public static class TapLockExtensions
    {
        /// <summary>
        /// A single static value shared by every ITapLock object, so any attempt on any object
        /// resets the timeout.
        /// </summary>
        private static DateTime _lastTappedTime = DateTime.Now;

        public static bool AcquireTapLock(this ITapLock obj)
        {
            try
            {
                var tapLockVars = obj.TapLockVars;
                if (!tapLockVars.Locked)
                {
                    // The assignment expression is always true, so a free lock is taken and true
                    // returned.
                    if (tapLockVars.Locked = true)
                    {
                        obj.TapLockVars = tapLockVars;
                        if (tapLockVars.Locked)
                        {
                            return true;
                        }
                    }
                }

                // When locked: with the previous attempt 4 s ago this returns true, and with it 2
                // s ago it returns false.
                return _lastTappedTime.AddSeconds(3) < DateTime.Now;
            }
            finally
            {
                // Runs on every call, so repeated taps within 3 s keep delaying the timeout.
                _lastTappedTime = DateTime.Now;
            }
        }

        public static void ReleaseTapLock(this ITapLock obj)
        {
            var tapLockVars = obj.TapLockVars;
            tapLockVars.Locked = false;
            obj.TapLockVars = tapLockVars;
        }
    }
    // ************
    // Lock until explicitly unlock
    public static class NoTimeUnlockTapLockExtensions
    {
        public static bool AcquireTapLock(this INoTimeUnlockTapLock obj)
        {
            var objTapLockVars = obj.TapLockVars;
            if (!objTapLockVars.Locked)
            {
                if (objTapLockVars.Locked = true)
                {
                    obj.TapLockVars = objTapLockVars;
                    var result = objTapLockVars.Locked;
                    return result;
                }
            }
            return false;
        }

        public static void ReleaseTapLock(this INoTimeUnlockTapLock obj)
        {
            var tapLockVars = obj.TapLockVars;
            tapLockVars.Locked = false;
            obj.TapLockVars = tapLockVars;

        }
    }
}
