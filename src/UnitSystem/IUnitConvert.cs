using System;

namespace BRABEREN.UnitSystem
{
    /// <summary>
    /// 最近使用了哪个属性类型的单位系统，获取了这个单位系统下这个属性类型的第一个单位。
    /// </summary>
    public interface IUnitConvert
    {
        /// <returns>返回在当前单位集合中表示对应计量所使用的第一个单位在单位集合中的索引</returns>
        short Convert(MeasureEnum measure, Measure measure4UDM = null);
    }
}
