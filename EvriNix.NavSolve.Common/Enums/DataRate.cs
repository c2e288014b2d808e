/*
 * Three rate choices; ordinals 0 to 2, not hertz values, back each member.
 */
namespace EvriNix.NavSolve.Common.Enums;

public enum DataRate
{
    TwoHundreadFifty,
    TwoHundread,
    OneHundread
};
