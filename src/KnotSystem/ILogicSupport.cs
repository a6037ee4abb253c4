using System.Collections.Generic;

namespace BRABEREN.KnotSystem
{
    /// <summary>
    /// IntegrityCheck checks completeness; Implement writes the results into the output warehouse.
    /// </summary>
    public interface IImplementSupport
    { 
        /// <summary>
        /// 完整性检查（数据是否完整）
        /// 返回结果即Conductable属性
        /// </summary>
        bool IntegrityCheck();

        /// <summary>
        /// UI界面解务后产生的数据插入OutputDataWarehouse
        /// </summary>
        bool Implement(OutputDataWarehouse output);
    }

    /// <summary>
    /// 逻辑性检查（数据是否合理）
    /// </summary>
    public interface ILogicSupport
    {
        /// <summary>
        /// 执行逻辑性检查，更新Rational和ErrorReason两个属性
        /// </summary>
        void LogicCheck();

        /// <summary>
        /// 是否通过逻辑性检查（数据是否合理）
        ///子线程中意外不执行
        /// </summary>
        bool Rational { get; }

        /// <summary>
        /// 是否允许正向交互（即使用和修改数据）
        ///子线程中意外不执行
        /// </summary>
        bool Enable { get; }

        /// <summary>
        /// 阻止原因
        /// </summary>
        List<string> ProhibitionReason { get; }

        /// <summary>
        /// 允许交互操作
        /// </summary>
        bool Interactable { get; }
    }
}
