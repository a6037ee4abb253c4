namespace BRABEREN.Core
{
    /// <summary>
    /// 数量来源类型
    /// </summary>
    public enum QuantitySource
    { 
        /// <summary>
        /// 网格中的静态数据
        /// </summary>
        MeshStatic, 

        /// <summary>
        /// 网格中的动态数据
        /// </summary>
        MeshDynamic, 

        /// <summary>
        /// 规则中的静态参数
        /// </summary>
        SummStatic, 

        /// <summary>
        /// 规则中的动态参数
        /// </summary>
        SummDynamic
    }

    /// <summary>
    /// 标记仿射接口
    /// </summary>
    internal interface IVirtual
    {
        #region Methods
        /// <summary>
        /// 根据自身原始键值进行转换，获取新界面参数并更新自身
        /// </summary>
        /// <returns>是否更新成功（参数体不存在则更新失败）</returns>
        bool Recalculate();

        /// <summary>
        /// 关联到给定的流程实例。更改自身的键值关联到CaseSn为指定值的参数实例
        /// </summary>
        /// <param name="caseSn">流程实例</param>
        void CaseSnAttach(long caseSn);

        /// <summary>
        /// 关联到给定子流程Id
        /// </summary>
        /// <param name="subCaseId">子流程Id</param>
        void SubCaseIdAttach(int subCaseId);
        #endregion
    }
}
