/*
 * Output rate choices under a 100 Hz top rate, each labelled in hertz by DisplayName.
 */
using static EvriNix.Blended.NetCore.Utils.EnumUtils;

namespace EvriNix.NavSolve.Common.Enums
{
    /// <summary>
    /// Ordinals run from fastest to slowest, so OneHundread is 0 and One is 8; cast values are
    /// never hertz.
    /// </summary>
    public enum OneHundredDataRate
    {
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
        [DisplayName("4 Hz")]
        Four,
        [DisplayName("2 Hz")]
        Two,
        [DisplayName("1 Hz")]
        One
    };
}
