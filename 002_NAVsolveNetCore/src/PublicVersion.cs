using EvriNix.BaseStationUtilities.XPlatform;
using System.Reflection;

namespace NAVsolveNetCore
{
    /// <summary>
    /// Version shown in the banner and by --version.
    /// </summary>
    internal static class PublicVersion
    {
        #region Private Variables

        private static int Major;
        private static int Minor;
        private static int Build;
        private static int Revision;
        #endregion Private Variables
        #region Public Properties

        public static System.Version Version
        {
            get
            {
                System.Version version = null;
                // Windows reads the assembly version; other platforms build it from the fields
                // below, which are never assigned here and so stay 0.0.0.
                if (OSDetect.IsWindows)
                {
                    version = Assembly.GetExecutingAssembly().GetName().Version;
                }
                else
                {
                    version = new System.Version(Major, Minor, Build);
                }
                return version;
            }
        }
        #endregion Public Properties
    }
}
