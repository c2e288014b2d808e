/*
 * Supplies the program version shown in the banner. On Windows this is the executing assembly's
 * full version; elsewhere it is rebuilt from the major, minor and build parts, leaving out the
 * revision.
 */
using EvriNix.BaseStationUtilities.XPlatform;
using System.Reflection;

namespace NAVsolveNetCore
{
    internal static class PublicVersion
    {
        #region Private Variables

        private static int Major = Assembly.GetExecutingAssembly().GetName().Version.Major;
        private static int Minor = Assembly.GetExecutingAssembly().GetName().Version.Minor;
        private static int Build = Assembly.GetExecutingAssembly().GetName().Version.Build;
        private static int Revision = Assembly.GetExecutingAssembly().GetName().Version.Revision;
        #endregion Private Variables
        #region Public Properties

        public static System.Version Version
        {
            get
            {
                System.Version version = null;
                // Windows reads the assembly version; other platforms build it from the fields
                // above, which hold that version's parts.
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
