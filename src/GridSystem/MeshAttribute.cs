namespace BRABEREN.GridSystem
{
    /// <summary>
    /// Values are powers of two so several can be combined, such as dimension, medium and cell
    /// shape together.
    /// </summary>
    [System.Flags]
    public enum MeshAttribute : uint
    {
        /// <summary>
        /// 三维网格
        /// </summary>
        Grid3D = 1,

        /// <summary>
        /// 二维网格
        /// </summary>
        Grid2D = 2,

        /// <summary>
        /// 一维网格
        /// </summary>
        Grid1D = 4,

        /// <summary>
        /// 完全解耦的单相连续介质（没有裂缝）,用户自定义输入网格、角点网格等供模拟器使用的网格
        /// </summary>
        Matrix = 8,

        /// <summary>
        /// 双重介质系统，描述裂缝特性的DP网格
        /// </summary>
        Fracture_DP = 16,

        /// <summary>
        /// 离散细观裂缝系统，描述裂缝特性的网格
        /// </summary>
        Fracture_Discrete = 32,

        /// <summary>
        /// 离散细观断层系统，描述裂缝特性的网格
        /// </summary>
        Fault_Discrete = 64,

        /// <summary>
        /// 直角六面体（长方体）网格，角点网格
        /// </summary>
        Hex_CPG = 128,

        /// <summary>
        /// 曲面矩形（映射网格），随地形起伏矩形网格
        /// </summary>
        Hex_Quad = 256,

        /// <summary>
        /// 三棱柱网格
        /// </summary>
        TriPrism = 512,
        /// <summary>
        /// 类 Pebi 多边形的棱柱网格
        /// </summary>
        PebiPrism = 1024,
        /// <summary>
        /// 四面体网格，Pebi 网格
        /// </summary>
        Tet = 2048,
        /// <summary>
        /// 径向网格
        /// </summary>
        Radial = 4096,


        /// <summary>
        /// 网格体，多维数据集合
        /// </summary>
        PolygonSet = 8192,

        /// <summary>
        /// 原始网格
        /// </summary>
        PrimordialMesh = 16384,

        /// <summary>
        /// 加密网格
        /// </summary>
        RefinedMesh = 32768,
    }
}
