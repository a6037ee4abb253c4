using BRABEREN.GridSystem;
using System.Collections.Generic;


namespace BRABEREN.Core
{
    /// <summary>
    /// 供SIMBA数据结构使用的接口。
    /// 用以实现树形数据的呈现
    /// 用于面向对象的二维/三维图形构建
    /// </summary>
    public interface ISubstance
    {
        #region Properties
        /// <summary>
        /// 用以确定子项目对象的集合
        /// </summary>
        List<ISubstance> Subsystem { get; }
        /// <summary>
        /// Together with Name and Tag, this is what tree and graphics views use to show a node.
        /// </summary>
        string Class { get; }
        string Name { get; }
        string Tag { get; }
        #endregion
        /// <summary>
        /// 向子元素中添加
        /// </summary>
        /// <param name="substance"></param>
        void Add(ISubstance substance);
        /// <summary>
        /// 从子元素中移除
        /// </summary>
        void Remove(ISubstance substance);
        /// <summary>
        /// 在子项中寻找与给定的name相同的Element是否存在
        /// </summary>
        /// <param name="name"></param>
        /// <returns>存在与否</returns>
        ISubstance FindSubItem(string name);


        #region Properties
        /// <summary>
        /// True for a node with no children; LeavesSet collects such nodes from the subtree.
        /// </summary>
        bool IsLeafItem { get; }
        /// <summary>
        /// 叶子节点的集合
        /// </summary>
        List<ISubstance> LeavesSet { get; }
        #endregion Properties
    }
}
