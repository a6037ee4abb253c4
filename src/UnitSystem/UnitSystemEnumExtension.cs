/*
 * Parses a string into a UnitSystemEnum member by name via Enum.Parse.
 */
using System;

namespace BRABEREN.UnitSystem
{
    public static class UnitSystemEnumExtension
    {
        public static UnitSystemEnum ToUnitSystemEnum(this string value)
        {
            return (UnitSystemEnum)Enum.Parse(typeof(UnitSystemEnum), value);
        }

    }
}
