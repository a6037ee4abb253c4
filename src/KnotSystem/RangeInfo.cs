namespace BRABEREN.KnotSystem
{
    /// <summary>
    /// 范围信息
    /// </summary>
    public struct RangeInfo
    {
        /// <summary>
        /// 数值是否落在范围内
        /// </summary>
        private bool isLegal;

        /// <summary>
        /// 数值是否超出上限（只在数值超过上限时生效）
        /// </summary>
        private bool isExceedUpper;

        /// <summary>
        /// 超出范围所对的边界值
        /// </summary>
        private double rangeValue;

        /// <summary>
        /// 超出范围所对边界值的描述标签
        /// </summary>
        private string rangeTag;
    }
}
