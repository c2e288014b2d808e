/*
 * Output rate choices under a 200 Hz top rate, each labelled in hertz by DisplayName.
 */
using static EvriNix.Blended.NetCore.Utils.EnumUtils;

namespace EvriNix.NavSolve.Common.Enums
{
    /// <summary>
    /// Ordinals go from 200 Hz at 0 down to 1 Hz at 8; unlike OneHundredDataRate, there is no 4 Hz
    /// step.
    /// </summary>
    public enum TwoHundredDataRate
    {
        [DisplayName("200 Hz")]
        TwoHundread,
        [DisplayName("100 Hz")]
        OneHundread,
        [DisplayName("50 Hz")]
        Fifty,
        [DisplayName("25 Hz")]
        TwentyFive,
        [DisplayName("20 Hz")]
        Twenty,
        [DisplayName("10 Hz")]
        Ten,
        [DisplayName("5 Hz")]
        Five,
        [DisplayName("2 Hz")]
        Two,
        [DisplayName("1 Hz")]
        One
    };
}
