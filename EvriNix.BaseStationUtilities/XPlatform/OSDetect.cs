using System;

namespace EvriNix.BaseStationUtilities.XPlatform
{
    /// <summary>
    /// Tells which operating system the program runs on.
    /// </summary>
    public static class OSDetect
    {
        #region Public Properties

        public static bool IsWindows => OperatingSystem.IsWindows();
        #endregion Public Properties
    }
}
