/*
 * Five coverage modes, numbered 0 to 4 in declaration order.
 */
namespace BRABEREN.TimeSeriesData
{
    public enum CoverageMode
    { 
        Empty,
        Before, 
        After,
        Presence, 
        Imprecise 
    }
}
