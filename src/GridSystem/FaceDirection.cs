namespace BRABEREN.GridSystem
{
    /// <summary>
    /// Values 0 to 5 are fixed by assignment; code that indexes faces by number relies on this
    /// order.
    /// </summary>
    public enum FaceDirection : uint
    {
        K_MINUS = 0,        //     自上而下第一个面（k减少的面或者z减少的面）
        K_PLUS = 1,         //     自上而下第二个面（k增加的面或者z增加的面）
        I_MINUS = 2,        //     自左而右的第一个面（i减少的面或者x减少的面）
        J_MINUS = 3,        //     自前而后的第一个面（j减少的面或者y减少的面）
        I_PLUS = 4,         //     自左而右的第二个面（i增加的面或者x增加的面）
        J_PLUS = 5         //     自前而后的第二个面（j增加的面或者y增加的面）

    }
}
