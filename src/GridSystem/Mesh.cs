/*
 * Describes one mesh inside a GridSets: a geometry and named field properties, each wrapped in a
 * Replacement, plus a QuantityInfo per property name. Local cell indices map to global ones by
 * adding CellsStartInGlobal, which the owning GridSets assigns through Connect2GridSets. A main
 * mesh records in coveredBy, for each local cell, the serial number of the sub-mesh covering it,
 * with 0 meaning uncovered. CellsBeCover writes these entries, EraseTraceOfMesh clears them when
 * GridSets removes a sub-mesh, and IsSeeable hides covered or invalid cells.
 */
using BRABEREN.Core;
using BRABEREN.SimResultData;
using BRABEREN.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRABEREN.GridSystem
{
    /// <summary>
    /// 描述由虫孔 和 割理 组成的系统
    /// 此处，通过一个小孔网格（主网格） + N个裂缝骨架（从网格） = 描述完整系统的子网格集合
    /// 此处，通过一个管状骨架（主网格）+ 气室网格（从网格） + 死端网格 = 描述完整系统的子网格集合
    /// 此处，在骨架指导下的各向异性网格，向用户提供模型表征描述。计算和可视化依赖此网格
    /// </summary>
    [Serializable]
    public class Mesh
    {
        #region 内部变量
        private readonly long serialNumber;
        private readonly MeshAttribute attributes;
        /// <summary>
        /// 判断此类对象是否为从网格
        /// </summary>
        public readonly bool IsSubMesh = false;
        /// <summary>
        /// Function1：通过此对象，用户或求解器添加附加在网格上的场变量：内部构造（SubMesh(通用),CartesianMesh（去TopDown类）,CornerPointGrid）
        /// Function2：外部调用：网格体系内的基本要素（adjacent function）静态属性由此接口提供
        /// </summary>
        internal Replacement<MeshGeometry> geometry;
        /// <summary>
        /// 用此对象访问本体所在的网格
        /// </summary>
        private GridSets grid;
        /// <summary>
        /// Offset of local cell 0 in the GridSets-wide numbering; stays 0 until the mesh is
        /// connected.
        /// </summary>
        private int cellsStartInGlobal = 0;
        /// <summary>
        ///  这里存储着订阅GridSets的所有Mesh的网格信息
        /// </summary>
        private Dictionary<int, MultiValueDictionary<int, ConnectionInformation>> connectionsOfIntergroup;
        /// <summary>
        ///  要修改此数组，需要通过主网格所在的Mesh对象访问子网格，并修改从网格对象上的相关属性。
        /// </summary>
        private List<int> coveredBy;
        /// <summary>
        /// 本网格的描述信息
        /// </summary>
        public readonly string Tag = "";
        /// <summary>
        /// 以哈希表方式存储，关联到几何系统的变量，如含油饱和度信息等
        /// </summary>
        internal Dictionary<string, Replacement<MeshProperty>> properties = new Dictionary<string, Replacement<MeshProperty>>();

        /// <summary>
        /// Kept in step with properties: both are keyed by the same names and changed together by
        /// AddProperty and RemoveProperty.
        /// </summary>
        private Dictionary<string, QuantityInfo> quantityInfos = new Dictionary<string, QuantityInfo>();

        #endregion
        #region 构造函数
        /// <summary>
        /// 网格构造函数
        /// </summary>
        public Mesh(string Tag, MeshGeometry Geometry, MeshAttribute attributes, bool IsSubMesh = false)
        {
            this.Tag = Tag;
            this.geometry = new Replacement<MeshGeometry>(Geometry);
            this.attributes = attributes;
            this.IsSubMesh = IsSubMesh;
            this.serialNumber = SerialNumberGenerator.GetNew();
            // One zero entry per cell, sized from the geometry's count at construction; a later
            // change in CellCount does not resize it.
            this.coveredBy = new List<int>(new int[Geometry.CellCount]);
        }

        #endregion
        #region Public

        /// <summary>
        /// SerialNumber是网格身份的唯一标识
        /// </summary>
        public long SerialNumber
        {
            get { return serialNumber; }
        }

        public bool Is(MeshAttribute attribute)
        {
            // HasFlag needs every bit of the argument, so a combined argument matches only when
            // all its flags are set.
            return attributes.HasFlag(attribute);
        }
        /// <summary>
        /// 从网格中（adressCode）索引到其所在的网格（GlobalIndex）
        /// </summary>
        /// <param name="localIndex"></param>
        /// <returns></returns>
        public int LocalIndex2Global(int localIndex)
        {
            // With CellsStartInGlobal 100, local 5 maps to global 105, and GlobalIndex2Local maps
            // 105 back to 5.
            return localIndex + CellsStartInGlobal;
        }
        /// <summary>
        /// 从网格（GlobalIndex）索引到其所在的网格中（adressCode）
        /// </summary>
        /// <param name="globalIndex"></param>
        /// <returns></returns>
        public int GlobalIndex2Local(int globalIndex)
        {
            return globalIndex - CellsStartInGlobal;
        }
        /// <summary>
        /// 获取网格的几何信息
        /// </summary>
        public MeshGeometry Geometry
        {
            get { return geometry.Value; }
        }
        internal GridSets GridsetsPtr 
        {
            get { return grid; }
        }
        /// <summary>
        /// 当前网格在全局编号中的起点
        /// </summary>
        public int CellsStartInGlobal
        {
            get { return cellsStartInGlobal; }
            set { cellsStartInGlobal = value; }
        }
        public void Connect2GridSets(GridSets gridsets, int startInGlobal)
        {
            this.grid = gridsets;
            // Called both when a mesh is added and when a sealed GridSets is copied, so the back
            // reference follows whichever instance last attached it.
            this.cellsStartInGlobal = startInGlobal;

        }
        /// <summary>
        /// 设置网格上具备的场属性，每次新增，则版本更新
        /// </summary>
        internal void AddProperty(string key, MeshProperty property)
        {
           
            // Dictionary.Add throws on a repeated key; since properties is written first, a
            // duplicate leaves both dictionaries untouched.
            properties.Add(key, new Replacement<MeshProperty>(property));
            quantityInfos.Add(key, property.QuantityInfo);
        }
        /// <summary>
        /// 移除网格上具备的场属性
        /// </summary>
        internal void RemoveProperty(string key)
        {

            // Removing a name that is not present does nothing.
            properties.Remove(key);
            quantityInfos.Remove(key);
        }
        /// <summary>
        ///获取网格上属性
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public MeshProperty GetProperty(string key)
        {
            // Returns null for an unknown key instead of throwing.
            if (properties.TryGetValue(key, out var v))
                return v.Value;
            else
                return null;
        }
        /// <summary>
        ///获取网格上属性信息
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public QuantityInfo GetPropertyInfo(string key)
        {
            // An unknown key gives the default QuantityInfo.
            if (quantityInfos.TryGetValue(key, out var v))
                return v;
            else
                return default(QuantityInfo);
        }
        public string[] GetPropertyList()
        {
            // Names come from quantityInfos, which mirrors the property keys.
            return quantityInfos.Keys.ToArray();
        }
        internal void AddIntergroupConnections(List<Tuple<int, int, ConnectionInformation>> connections)
        {
            if (connections == null) return;
        }
        /// <summary>
        /// 主网格范畴内（adressCode）局部坐标索引被从网格覆盖时
        /// 基于GridSets对象实现，此方法，只能初始化一次
        /// </summary>
        internal void CellsBeCover(int subMeshSN, List<int> coveredCells)
        {
            // Cells listed later, or given in later calls, overwrite earlier owners; the indices
            // are local to this mesh and must lie inside coveredBy.
            if (coveredCells == null || coveredCells.Count == 0) return;
            var C = coveredCells.Count;
            for (int i = 0; i < C; i++)
            {
                coveredBy[coveredCells[i]] = subMeshSN;
            }
        }
        /// <summary>
        /// 指网格局部坐标（localIndex）是否能被看到
        /// </summary>
        /// <param name="localIndex"></param>
        /// <returns></returns>
        public bool IsSeeable(int localIndex)
        {
            // A cell is visible only when no sub-mesh covers it and the geometry does not flag it
            // invalid.
            return coveredBy[localIndex] == 0 && geometry.Value.Valid(localIndex);
        }
        /// <summary>
        /// 指网格局部坐标（localIndex）是否被从网格覆盖
        /// </summary>
        /// <param name="localIndex"></param>
        /// <returns></returns>
        public bool BeCovered(int localIndex)
        {
            return coveredBy[localIndex] != 0;
        }
        /// <summary>
        /// 获取覆盖该局部坐标的从网格SerialNumber
        /// </summary>
        /// <param name="localIndex_BeCovered"></param>
        /// <returns></returns>
        public int SubGirdSerialNumber(int localIndex_BeCovered)
        {
            // Returns 0 for a cell that no sub-mesh covers.
            return coveredBy[localIndex_BeCovered];
        }
        /// <summary>
        /// 对coveredBy相关机制的补充 - 清除指定网格留下的覆盖记录
        /// </summary>
        internal void EraseTraceOfMesh(long sn)
        {
            // Scans the geometry's current cell count and resets every entry equal to sn back to
            // 0, so those cells become visible again if they are valid.
            for (int i = 0; i < geometry.Value.CellCount; i++)
            {
                if (coveredBy[i] == sn)
                {
                    coveredBy[i] = 0;
                }
            }
        }
        #endregion
    }
}
