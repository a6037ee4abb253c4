/*
 * Turns a name string into a MeasureEnum, using USER_DEFINED as the fallback.
 */
using System;

namespace BRABEREN.UnitSystem
{
    public static class MeasureEnumExtension
    {
        public static MeasureEnum ConvertToMeasureEnum(this string str)
        {
            // Unknown names and null input both end here, because the exception is swallowed.
            MeasureEnum measureTag = MeasureEnum.USER_DEFINED;
            try
            {
                // The text is upper-cased before parsing, so "length" and "LENGTH" give the same
                // result; Enum.Parse also accepts digit strings.
                measureTag = (MeasureEnum)Enum.Parse(typeof(MeasureEnum), str.ToUpper());
            }
            catch (Exception)
            {
                //ignore the exception
            }

            return measureTag;
        }
    }
}
