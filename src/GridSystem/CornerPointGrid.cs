/*
 * Represents a three-dimensional corner-point grid of Nx by Ny by Nz cells whose topology lives in
 * the inherited MeshGeometryCore. Either Construction overload first sizes the core with the three
 * counts. It then fills the core from pillar arrays (coord, zcorn) or from per-cell flags with
 * node data, takes the arrays over into managed memory, sets IsValid and rebuilds the
 * border-to-cell pairs. ReverseBuild turns the core back into pillar arrays, and deserialization
 * rebuilds the core from the restored arrays.
 */
using BRABEREN.Utils;
using System;
using System.Linq;

namespace BRABEREN.GridSystem
{
    [Serializable]
    public class CornerPointGrid : MeshGeometry
    {
        public CornerPointGrid(int Nx, int Ny, int Nz) : base(3, 3)
        {
            this.Nx = Nx;
            this.Ny = Ny;
            this.Nz = Nz;
        }
        /// <summary>
        /// Reads the core's count, so it is only meaningful after a Construction overload or
        /// deserialization has run.
        /// </summary>
        public override uint CellCount
        {
            get
            {
                return Core.NumberOfCells;
            }
        }
        public int Nx { get; private set; }
        public int Ny { get; private set; }
        public int Nz { get; private set; }

        /// <summary>
        /// 便于访问
        /// </summary>
        /// <param name="GlobalIndex"></param>
        /// <param name="I"></param>
        /// <param name="J"></param>
        /// <param name="K"></param>
        public void GetIJK(int GlobalIndex, out int I, out int J, out int K)
        {
            // Inverts LocalIndex: with Nx=4 and Ny=3, index 17 gives K=17/12=1 with remainder 5,
            // then J=5/4=1 with remainder 1, then I=1, and LocalIndex(1,1,1) is 17 again.
            K = GlobalIndex / (this.Nx * Ny); GlobalIndex -= K * (this.Nx * this.Ny);
            J = GlobalIndex / Nx; GlobalIndex -= J * Nx;
            I = GlobalIndex;
        }

        public void Construction(double[] coord, double[] zcorn)
        {
            Core.CornerPointGrid((uint)Nx, (uint)Ny, (uint)Nz);
            Core.ConstructFromEclipsePillarFormat(coord, zcorn);
            Core.TakeoverFromCppCore();
            // Pillar input carries no flags, so all Nx*Ny*Nz cells are marked valid.
            IsValid = Enumerable.Repeat(true, Nx * Ny * Nz).ToArray();
            AdjacentCellsRecollect();
        }
        public void Construction(int[] isValid, double[] nodeCoordinates, uint[] focusdCell2NodeIndex)
        {
            Console.WriteLine("    -- 开始生成网格...");

            Core.CornerPointGrid((uint)Nx, (uint)Ny, (uint)Nz);
            Core.ConstructFromPbrsFormat(isValid, nodeCoordinates, focusdCell2NodeIndex);
            Console.WriteLine("    -- 构造网格的拓扑完成，开始进行网格压缩...");
            // Nonzero entries of isValid mark kept cells; the same array goes to compression and
            // then becomes the managed IsValid flags.
            Core.SparseGridCompression(isValid);

            Console.WriteLine("    -- 网格压缩完成，准备将数据提到c#中来...");
            Core.TakeoverFromCppCore();
            IsValid = isValid.Select(flag => flag != 0).ToArray();
            AdjacentCellsRecollect();

            // Runs after the border pairs are collected, so CellCount reports the focused-cell
            // count only from here on.
            Core.NumberOfCells = Core.FocusdCellsCount();//当只有部分网格是上用户指定的对象时，才区别

        }

        public void ReverseBuild(out double[] coord, out double[] zcorn)
        {
            Core.ReverseBuildEclipsePillarFormat(out coord, out zcorn);
        }
        //将ijk转到局部编号
        public override int LocalIndex(int o1, int o2 = 0, int o3 = 0)
        {
            return (o3 * Ny + o2) * Nx + o1;
        }
        /// <summary>
        /// 请大家务必保留 - 反序列化（底层C++模型创建有关）
        /// </summary>
        /// <param name="context"></param>
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            this.DataBaseInformationDistribute(context.Context);//向下传递服务器信息，利用这个通道：将单核服务器的上下文信息传到Materialization下去
            this.Core.CornerPointGrid((uint)Nx, (uint)Ny, (uint)Nz);
            Core.BestowToCppCore();
        }
    }
}
