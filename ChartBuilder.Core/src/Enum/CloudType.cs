/*
 * Cloud subscription tiers with explicit values, from None at zero to CloudProPremium at nine.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum CloudType
    {
        None = 0,
        Trial = 1,
        Intro = 2,
        Pro = 3, //legacy cloud
        Premium = 4, //legacy cloud
        CloudProBasic = 5,
        CloudProIntro = 6,
        CloudProStandard = 7,
        CloudProPlus = 8,
        CloudProPremium = 9
    }
}
