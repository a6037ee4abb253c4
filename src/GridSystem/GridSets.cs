/*
 * Holds the meshes of one model keyed by SerialNumber and gives each a contiguous block of global
 * cell indices in the order they were added. Every instance gets a fresh serial number and is put
 * in CachingSystem. Editing goes through VersionControl. Until Modified is set false, the instance
 * itself changes and is returned. After that, each edit works on a deep copy with a new serial
 * number, so callers must continue with the returned GridSets rather than the one they called.
 * Meshes point back to their owning instance through Connect2GridSets.
 */
using BRABEREN.Core;
using BRABEREN.KnotSystem;
using BRABEREN.Management;
using BRABEREN.SimResultData;
using BRABEREN.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRABEREN.GridSystem
{
    /// <summary>
    /// GridSets - 存储网格体系及其衍生信息
    /// 每个网格体系有唯一的SerialNumber，当网格产生变更时，生成新实例，拥有新的SerialNumber
    /// </summary>
    [Serializable]
    public class GridSets : IIdentity
    {
        #region 内部变量
        /// <summary>
        /// 用于CachingSystem,为了高效的Caching
        /// </summary>
        private long serialNumber = 0;
        /// <summary>
        /// 当此网格映射代表模型中的一块连续体时，此关键词为MeshSerialNumber（主网格）
        /// 当此网格映射代表一个骨架等网格时，此关键词为骨架号（DgNo）
        /// </summary>
        private Dictionary<long, Mesh> meshDictionary = new Dictionary<long, Mesh>();

        /// <summary>
        /// modified = false时，代表当前GridSets已经实例化完毕，之后不可修改
        /// 需要VersionControl控制
        /// </summary>
        private bool modified = true;
        #endregion
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public GridSets()
        {
            // The serial number must exist before the instance is cached under it.
            UpdateSN();
            CachingSystem.Add(SerialNumber, this);
        }
        #endregion
        #region 对象方法
        
        /// <summary>
        /// 获取所有的网格的SerialNumber
        /// </summary>
        /// <returns></returns>
        public long[] GetMeshSerialNumbers()
        {
            return meshDictionary.Keys.ToArray();
        }

        /// <summary>
        /// 通过SerialNumber，获取Mesh
        /// </summary>
        /// <returns></returns>
        public Mesh GetMeshWithSerialNumber(long sn)
        {
            // An unknown serial number throws; callers never get null back.
            if (!meshDictionary.ContainsKey(sn))
                throw new Exception("Current grid not found");
            return meshDictionary[sn];
        }
        /// <summary>
        /// 仅当Modified = true时使用此方法，添加从Mesh
        /// </summary>
        /// <param name="mesh"></param>
        public GridSets AddSingleMesh(Mesh mesh)
        {
            // 计算全局编号
            int cellStart = 0;
            // Global numbering is contiguous in enumeration order, so a new mesh starts right
            // after the last one. With meshes of 100 and 40 cells starting at 0 and 100, the next
            // starts at 140. Assigning by key means a mesh whose SerialNumber is already present
            // replaces that entry.
            if (meshDictionary.Count != 0)
            {
                var bm = meshDictionary.Values.Last(); // 在c#中，键值对字典属于无序存储，这里默认情况下大家不去改动，那么既然是定义在孔隙空间上的属性，那么所有网格都是根据小孔的顺序来排列的吧
                cellStart = bm.CellsStartInGlobal + (int)bm.Geometry.CellCount;
            }

            // The mesh is connected to the instance that the version check returns, which is a copy
            // when this instance is sealed.
            var tmp = VersionControl();
            mesh.Connect2GridSets(tmp, cellStart);
            tmp.meshDictionary[mesh.SerialNumber] = mesh;


            return tmp;
        }

        public GridSets RemoveSingleMesh(long sn)
        {
            // Only sub-meshes may be removed; the check runs on this instance and also throws when
            // the number is unknown.
            if (!GetMeshWithSerialNumber(sn).IsSubMesh)
            {
                throw new Exception("Only SubMesh can be deleted");
            }
            var tmp = VersionControl();
            int cellStart = 0;
            // Every mesh drops coverage records pointing at the removed one, and the rest are
            // renumbered back to back. For A(100), B(30) and C(20) with B removed, C moves from
            // 130 to 100.
            foreach (var item in tmp.meshDictionary.Values)
            {
                item.EraseTraceOfMesh(sn);
                if (item.SerialNumber == sn) continue;
                item.CellsStartInGlobal = cellStart;
                cellStart += (int)item.Geometry.CellCount;
            }
            tmp.meshDictionary.Remove(sn);
            return tmp;
        }
        /// <summary>
        /// 仅当Modified = true时使用此方法，用于在网格上添加定义在毛细管Geometry上的变量
        /// 此操作必须添加在GirdSets.AddSingleMesh之后
        /// </summary>
        /// <param name="meshSN"></param>
        /// <param name="key"></param>
        /// <param name="property"></param>
        public GridSets AddProperty(long meshSN, string key, MeshProperty property)
        {
            var tmp = VersionControl();
            // Works on the instance VersionControl returned, so a sealed original keeps its
            // properties unchanged.
            tmp.GetMeshWithSerialNumber(meshSN).AddProperty(key, property);
            return tmp; 
        }

        public GridSets RemoveProperty(long meshSN, string key)
        {
            var tmp = VersionControl();
            tmp.GetMeshWithSerialNumber(meshSN).RemoveProperty(key);
            return tmp;

        }
        public string[] AllProperties
        {
            get
            {
                // Collects names from every mesh and removes duplicates, so a key used on two
                // meshes appears once.
                var tmp = new List<string>();
                foreach (var item in meshDictionary.Values)
                {
                    tmp.AddRange(item.GetPropertyList());
                }
                return tmp.Distinct().ToArray();
            }
        }
        public bool IsDualGrid
        {
            get
            {
                // Needs at least two meshes and at least one of them flagged Fracture_DP.
                if (meshDictionary.Count < 2)
                    return false;
                foreach (var item in meshDictionary.Values)
                {
                    if (item.Is(MeshAttribute.Fracture_DP))
                        return true;
                }
                return false;
            }
        }
        public bool IsSection
        {
            get
            {
                return false;
            }
        }

        
#endregion
#region IIdentity



        /// <summary>
        /// SerialNumber在这里每次都新建
        /// </summary>
        public long SerialNumber
        {
            get { return serialNumber; }
            private set { serialNumber = value; }
        }
        /// <summary>
        /// 每个网格有唯一的SerialNumber，如果改变网格结构时，创建新网格。
        /// 此Modified标签是一种约定，即为true时，可以修改之前创建的已经存储的模型，
        /// </summary>
        public bool Modified
        {
            get { return modified; }
            // Setting false seals the instance for good. Sealed is never cleared here, so setting
            // true later leaves it sealed and later edits still go to copies.
            set { modified = value; if (modified == false) Sealed = true; }
        }

        /// <summary>
        /// Being an auto-property, it is serialized with the rest and so carried into the deep
        /// copy, which is why VersionControl clears it on the copy.
        /// </summary>
        private bool Sealed { get; set; }
        #endregion
        #region 内部方法
        /// <summary>
        /// 更新SerialNumber, 此方法为供类内使用，且保持增序，方便查找
        /// </summary>
        internal void UpdateSN()
        {
            SerialNumber = SerialNumberGenerator.GetNew();
        }

        /// <summary>
        /// 已封存时拷贝出新版本（新的SerialNumber）并重新连接各网格，未封存时直接返回自身
        /// </summary>

        private GridSets VersionControl()
        {
            if (Sealed == false) return this;

            GridSets tmp = Method.DeepCopyByBinary<GridSets>(this);
            tmp.Sealed = false;
            tmp.UpdateSN();
            tmp.Modified = true;

            // Each cloned mesh is attached to the copy and its global start is recomputed
            // cumulatively, in the same order AddSingleMesh and RemoveSingleMesh use.
            int cellStart = 0;
            foreach (var item in tmp.meshDictionary.Values)
            {
                item.Connect2GridSets(tmp, cellStart);
                cellStart += (int)item.Geometry.CellCount;
            }
            // The copy is cached under its new number, just as the constructor caches new
            // instances.
            CachingSystem.Add(tmp.SerialNumber, tmp);

            return tmp;
        }
        #endregion

        /// <summary>
        /// (ForLocalVersion)必须写
        /// 来到此类，将内部实现了IReplacement的成员向下传，以便服务器级别的数据库信息可以传到更下一级的成员中去
        /// </summary>
        /// <param name="dbInfo"></param>
        public void DataBaseInformationDistribute(object dbInfo)
        {
            // Hands dbInfo to every IReplacement among the mesh geometries and property wrappers.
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
            var Replacements = new List<object>();
            // For each mesh, the geometry wrapper comes first, then its property wrappers; purpose
            // does not change the result.
            foreach (var item in meshDictionary.Values)
            {
                Replacements.Add(item.geometry);
                foreach (var layer1 in item.properties.Values)
                {
                    Replacements.Add(layer1);
                }
            }
            return Replacements;
        }

    }
}
