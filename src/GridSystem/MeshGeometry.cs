/*
 * Abstract geometry base shared by the grid types. It holds fixed dimension and order counts, a
 * per-cell validity array, a flat list of cell pairs for internal borders, and a MeshGeometryCore
 * with the topology arrays. Construction registers the instance in CachingSystem under a new
 * serial number. Derived classes fill the core, set IsValid and then call AdjacentCellsRecollect,
 * after which Border_Cells can answer. The core arrays are also handed out so that database
 * information reaches those that are IReplacement.
 */
using BRABEREN.Core;
using BRABEREN.Management;
using BRABEREN.SimResultData;
using BRABEREN.Utils;
using System;
using System.Collections.Generic;

namespace BRABEREN.GridSystem
{
    [Serializable]
    public abstract class MeshGeometry : IIdentity
    {
        #region 静态信息
        public readonly int Dimensions;

        public readonly int Orders;
        /// <summary>
        /// One flag per local cell, set by the derived class; Valid reads it directly.
        /// </summary>
        internal bool[] IsValid;
        /// <summary>
        /// 血泪教训：可以调用接口获得，减轻数据库压力
        /// </summary>
        protected List<int> AdjacentCellsOfBorders;
        #endregion
        #region 序列化信息
        private readonly long serialNumber;
        #endregion
        #region 公用方法
        public abstract uint CellCount { get; }
        /// <summary>
        /// // 当下选择的坐标索引方式，能区算力的快慢
        /// </summary>
        public abstract int LocalIndex(int o1, int o2 = 0, int o3 = 0);
        #endregion
        public MeshGeometryCore Core { get; protected set; } = new MeshGeometryCore();

        #region 构造函数
        //给派生类使用
        public MeshGeometry(int dimensions, int orders)
        {
            this.Dimensions = dimensions;
            this.Orders = orders;
            this.serialNumber = SerialNumberGenerator.GetNew();
            // Runs before any derived constructor body, so the cached object does not yet carry
            // the derived fields.
            CachingSystem.Add(SerialNumber, this);
        }
        #endregion

        #region 对象方法
        /// <summary>
        /// 判断坐标系在Mesh范围内是否是有效格点
        /// </summary>
        /// <param name="localIndex"></param>
        /// <returns></returns>
        public bool Valid(int localIndex)
        {
            return IsValid[localIndex];
        }
        /// <summary>
        /// 判断某内部面两侧的网格坐标
        /// </summary>
        /// <param name="borderIndex"></param>
        /// <returns></returns>
        public void Border_Cells(int borderIndex, out int cell1Idx, out int cell2Idx)
        {
            // Border b occupies entries 2b and 2b+1, so border 3 reads entries 6 and 7.
            var twiceInt = borderIndex * 2;
            cell1Idx = AdjacentCellsOfBorders[twiceInt];
            cell2Idx = AdjacentCellsOfBorders[++twiceInt];//满足某内存数据的顺序存取要求
        }
        /// <summary>
        /// Fills AdjacentCellsOfBorders from the taken-over topology: each internal border (a
        /// half-border and its twin, counted once) gives the global cells on its two sides.
        /// </summary>
        protected void AdjacentCellsRecollect()
        {
            var twins = Core.HalfBorder2TwinsArray;
            var cells = Core.HalfBorder2CellsArray;
            AdjacentCellsOfBorders = new List<int>();
            // A null twin array leaves the list empty.
            for (uint halfBorder = 0; twins != null && halfBorder < twins.Length; halfBorder++)
            {
                // uint.MaxValue marks a half-border without a twin, which yields no pair.
                // Requiring halfBorder to be below its twin keeps each pair once: with twins 4 and
                // 9, index 4 adds cells[4] and cells[9], and index 9 is skipped.
                if (twins[halfBorder] != uint.MaxValue && halfBorder < twins[halfBorder])
                {
                    AdjacentCellsOfBorders.Add((int)cells[halfBorder]);
                    AdjacentCellsOfBorders.Add((int)cells[twins[halfBorder]]);
                }
            }
        }
        #endregion
        #region IIdentity 

        public bool IsSection
        {
            get
            {
                return false;
                
            }
        }

        public long SerialNumber
        {
            get { return serialNumber; }
        }

        public bool Modified
        {
            // Geometry never reports itself modified and ignores assignments.
            get { return false; }
            set { }
        }
        /// <summary>
        /// (ForLocalVersion)必须写
        /// 来到此类，将内部实现了IReplacement的成员向下传，以便服务器级别的数据库信息可以传到更下一级的成员中去
        /// </summary>
        /// <param name="dbInfo"></param>
        public void DataBaseInformationDistribute(object dbInfo)
        {
            var R = GetInnerReplacement(Initiator.local);
            if (R == null) return;
            foreach (var item in R)
            {
                var aim = item as IReplacement;
                if (aim != null)
                {
                    aim.SetDataBaseInformation(dbInfo);
                }
            }
        }
        /// <summary>
        /// (ForLocalVersion && ForServerVersion)必须写
        /// 将此类中的Replacement型的成员接出，以供数据库系统识别
        /// </summary>
        /// <returns></returns>
        public List<object> GetInnerReplacement(Initiator purpose = Initiator.local)
        {
            // Lists twelve core arrays in a fixed order; DataBaseInformationDistribute passes
            // dbInfo to those that are IReplacement.
            return new List<object>() {
               Core.cell2HalfBordersArray,Core. cell2HalfBordersStartArray,Core. halfBorder2TwinsArray,
                                       Core. halfBorder2CellsArray,Core. halfBorder2EdgesArray,Core. halfBorder2EdgesStartArray,
                                        Core. edge2NodesArray, Core. edge2HalfBordersArray,Core. edge2HalfBordersStartArray,
                                     Core.nodesCoordinatesArray ,Core.externalBorder ,Core.focusdCellsIndex };
        }
        #endregion
    }
}
