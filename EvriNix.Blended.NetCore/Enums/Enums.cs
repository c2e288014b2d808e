using EvriNix.Blended.NetCore.Utils;

namespace EvriNix.Blended.NetCore.Enums
{
    public enum BlendedProcessEnum
    {
        [EnumUtils.DisplayName("Simulated (Simulated)")]
        Simulated = 0,

        [EnumUtils.DisplayName("Combined (Forwards + Backwards)")]
        Combined = 1,

        [EnumUtils.DisplayName("Simulated and Combined (Simulated + Forwards + Backwards)")]
        SimulatednCombined = 2,

        /// <summary>
        /// None sits after the real modes so their values stay 0 to 2.
        /// </summary>
        None = 3
    }

    /// <summary>
    /// Passive runs only cook the .cd and .xcom files; offline runs process the RD into NCOM.
    /// </summary>
    public enum BlendedMode
    {
        BLENDED_MODE_OFFLINE = 0,
        Passive = 1
    }

    public enum CfgFileOption
    {
        RawData = 0,
        Device = 1,
        File = 2
    }

    /// <summary>
    /// Ordered by severity, so a threshold can be kept with a simple comparison.
    /// </summary>
    public enum LogLevel
    {
        None = 0,
        Debug = 1,
        Info = 2,
        Warn = 3,
        Error = 4,
        Fatal = 5
    }
}
