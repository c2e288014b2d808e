/*
 * Rate choices under a 250 Hz top rate, labelled by DisplayName; ordinal 0 is 250 Hz.
 */
using static EvriNix.Blended.NetCore.Utils.EnumUtils;

namespace EvriNix.NavSolve.Common.Enums;

/// <summary>
/// 125 Hz sits second, and there is no 100 Hz, 20 Hz or 4 Hz, so members do not align with the
/// other rate enums.
/// </summary>
public enum TwoHundredFiftyDataRate
{
    [DisplayName("250 Hz")]
    TwoHundreadFifty,
    [DisplayName("125 Hz")]
    OneHundreadTwentyFive,
    [DisplayName("50 Hz")]
    Fifty,
    [DisplayName("25 Hz")]
    TwentyFive,
    [DisplayName("10 Hz")]
    Ten,
    [DisplayName("5 Hz")]
    Five,
    [DisplayName("2 Hz")]
    Two,
    [DisplayName("1 Hz")]
    One
}
