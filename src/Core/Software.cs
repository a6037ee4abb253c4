namespace BRABEREN.Core
{
    public enum SoftwareCategory
    {
        Local,
        Calculation
    }

    /// <summary>
    /// The kind of program the library runs in; CachingSystem caches nothing in Calculation.
    /// </summary>
    public static class Software
    {
        public static SoftwareCategory Category { get; set; } = SoftwareCategory.Local;
    }
}
