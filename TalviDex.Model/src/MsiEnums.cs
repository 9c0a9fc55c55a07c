using System;

namespace TalviDex.Model
{
    /// <summary>
    /// msi.h INSTALLLEVEL: the install level passed to MsiConfigureProduct.
    /// </summary>
    public enum INSTALLLEVEL
    {
        INSTALLLEVEL_DEFAULT = 0,
        INSTALLLEVEL_MINIMUM = 1,
        INSTALLLEVEL_MAXIMUM = 0xFFFF
    }

    /// <summary>
    /// msi.h INSTALLSTATE: the state of a product or feature; the negative values are errors.
    /// </summary>
    public enum INSTALLSTATE
    {
        INSTALLSTATE_NOTUSED = -7,
        INSTALLSTATE_BADCONFIG = -6,
        INSTALLSTATE_INCOMPLETE = -5,
        INSTALLSTATE_SOURCEABSENT = -4,
        INSTALLSTATE_MOREDATA = -3,
        INSTALLSTATE_INVALIDARG = -2,
        INSTALLSTATE_UNKNOWN = -1,
        INSTALLSTATE_BROKEN = 0,
        INSTALLSTATE_ADVERTISED = 1,
        INSTALLSTATE_REMOVED = 1,
        INSTALLSTATE_ABSENT = 2,
        INSTALLSTATE_LOCAL = 3,
        INSTALLSTATE_SOURCE = 4,
        INSTALLSTATE_DEFAULT = 5
    }

    /// <summary>
    /// msi.h INSTALLLOGMODE: the message types an external UI handler receives.
    /// </summary>
    [Flags]
    public enum INSTALLLOGMODE : uint
    {
        INSTALLLOGMODE_FATALEXIT = 0x1,
        INSTALLLOGMODE_ERROR = 0x2,
        INSTALLLOGMODE_WARNING = 0x4,
        INSTALLLOGMODE_USER = 0x8,
        INSTALLLOGMODE_INFO = 0x10,
        INSTALLLOGMODE_FILESINUSE = 0x20,
        INSTALLLOGMODE_RESOLVESOURCE = 0x40,
        INSTALLLOGMODE_OUTOFDISKSPACE = 0x80,
        INSTALLLOGMODE_ACTIONSTART = 0x100,
        INSTALLLOGMODE_ACTIONDATA = 0x200,
        INSTALLLOGMODE_PROGRESS = 0x400,
        INSTALLLOGMODE_COMMONDATA = 0x800,
        INSTALLLOGMODE_INITIALIZE = 0x1000,
        INSTALLLOGMODE_TERMINATE = 0x2000,
        INSTALLLOGMODE_SHOWDIALOG = 0x4000,
        INSTALLLOGMODE_RMFILESINUSE = 0x2000000,
        INSTALLLOGMODE_INSTALLSTART = 0x4000000,
        INSTALLLOGMODE_INSTALLEND = 0x8000000
    }
}
