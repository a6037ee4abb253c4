/*
 * Kinds of knot objects, numbered 0 to 13 by declaration order, so reordering the members changes
 * their integer values.
 */
namespace BRABEREN.KnotSystem
{
    /// <summary>
    /// 结网对象类型
    /// </summary>
    public enum KnotObjType
    {
        INPUTWAREHOUSE, 
        PANEL, 
        CLUE, 
        DESK, 
        OPTION, 
        ENTITY, 
        PARAMINT,
        PARAMSTR,
        PARAMBOOL,
        PARAMDOUBLE,
        PARAMTABLE,
        VARIBALE,
        UNCLASSIFIED,  // 通配
        NULL
    }
}
