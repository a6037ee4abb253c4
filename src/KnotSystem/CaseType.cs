namespace BRABEREN.KnotSystem
{
    /// <summary>
    /// CASE类型
    /// </summary>
    public enum CaseType
    { 
        /// <summary>
        /// Derivative and optimize cases start from a base case.
        /// </summary>
        BaseCase,       // 基准case（当修改和优化前的case）
        DerivativeCase, // 派生case（修改后的case）
        OptimizeCase    // 优化case（优化后的case）
    }
}
