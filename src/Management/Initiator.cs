namespace BRABEREN.Management
{
    /// <summary>
    /// Who asks for an object's inner replacements, or starts a dump.
    /// </summary>
    public enum Initiator
    {
        local,
        General,
        OriginalTemporary,
        InsituTemporaryRULELESS,
        Database,
        EntireFamily,
        Evolution,
        INNEROP,
        SaveInDb,
        Inner
    }
}
