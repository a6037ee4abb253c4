/*
 * Converts a CaseType to its integer value and parses a member-name string into CaseType.
 * Enum.Parse throws on an unknown name.
 */
namespace BRABEREN.KnotSystem
{
    public static class CaseTypeExtension
    {
        public static int ToInt(this CaseType value)
        {
            return (int)value;
        }

        public static CaseType ToCaseType(this string value)
        {
            return (CaseType)System.Enum.Parse(typeof(CaseType), value);
        }
    }
}
