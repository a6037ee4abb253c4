/*
 * Three data kinds, valued 0, 1 and 2 in declaration order.
 */
namespace BRABEREN.KnotSystem
{
    /// <summary>
    /// 微调面板控件类型
    /// ！注意：该枚举类的含义与常规枚举类相反，整形数值大优先级高（即实数类型大于整数类型）
    /// </summary>
    public enum CoveredDataType
    { 
        _float, 
        _int, 
        _bool 
    }
}
