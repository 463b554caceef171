/*
 * Declares two interfaces that each expose a struct holding one Locked flag; the structs share a
 * shape but are distinct types, and changing Locked means assigning a whole struct back.
 */
namespace GarroVia.Interfaces
{
    public interface INoTimeUnlockTapLock
    {
        NoTimeUnlockTapLockVars TapLockVars { get; set; }
    }

    public interface ITapLock
    {
        TapLockVars TapLockVars { get; set; }
    }

    public struct NoTimeUnlockTapLockVars
    {
        public bool Locked;
    }

    public struct TapLockVars
    {
        public bool Locked;
    }
}
