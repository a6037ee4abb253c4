/*
 * Three unit systems stored as short values: METRIC 0, FIELD 1, LAB 2.
 */
namespace BRABEREN.UnitSystem
{
    public enum UnitSystemEnum : short
    {
        METRIC,
        FIELD,
        LAB
    }
}
