/*
 * Carries the offline run's settings; process type, smoothing and the configuration source are
 * fixed at construction, while the working folder and GxIx can be set later.
 */
using EvriNix.Blended.NetCore.Enums;

namespace EvriNix.Blended.NetCore.DataModel
{
    /// <summary>
    /// Settings of the offline Blended run, read from the settings XML.
    /// </summary>
    public class BlendedSettingsModel
    {
        public BlendedProcessEnum ProcessType { get; }
        public bool EnableSmoothing { get; }
        public CfgFileOption CfgFileOption { get; }
        public string ConfigFilePath { get; }
        public string WorkingFolder { get; set; }
        /// <summary>
        /// When true, the offline process adds the GxIx options to its configuration, exporting one
        /// from the RD first if no file was given.
        /// </summary>
        public bool EnableGxIx { get; set; }

        public BlendedSettingsModel(BlendedProcessEnum processType, bool enableSmoothing, CfgFileOption cfgFileOption, string configFilePath)
        {
            ProcessType = processType;
            EnableSmoothing = enableSmoothing;
            CfgFileOption = cfgFileOption;
            ConfigFilePath = configFilePath;
        }
    }
}
