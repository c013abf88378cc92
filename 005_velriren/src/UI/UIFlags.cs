/*
 * Bit flags up to 1 << 6, where SEVERITY_OK and STATE_DONE alias Valid and Completed. All, 0xFF,
 * covers every named bit.
 */
using System;
namespace VelriRen.UI
{
    [Flags]
    public enum UIFlags
    {
        None = 0,
        Visible = 1 << 0,
        Enabled = 1 << 1,
        Valid = 1 << 2,
        Active = 1 << 3,
        Changed = 1 << 4,
        Completed = 1 << 5,
        SEVERITY_OK = Valid,
        SEVERITY_ERROR = 1 << 6,
        STATE_DONE = Completed,
        All = 0xFF
    }
}
