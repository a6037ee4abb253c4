/*
 * Defines the abstract root of an input case tree: it keeps a dirty flag and last-modified time,
 * hands database information to its inner replacement objects, and passes checks and runs down to
 * its child knots. The tree links are left out of serialization and rebuilt by
 * ConstructTreeStructure, which runs both in the constructor and after deserialization.
 * GetInputDataWithSerialNumber loads a case from the knot cache first and from the database
 * otherwise. DeepClone pairs a binary copy with a reflection walk over IReplacement fields,
 * disconnecting and reconnecting the knot tree around that walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using BRABEREN.Core;
using BRABEREN.Management;
using BRABEREN.SimResultData;
using BRABEREN.UnitSystem;
using BRABEREN.Utils;

namespace BRABEREN.KnotSystem
{
    /// <summary>
    /// Data warehouse for recording data like HOMER
    /// </summary>
    [Serializable]
    public abstract class InputDataWarehouse : Entity, IIdentity
    {
        #region 成员用于记录信息

        /// <summary>
        /// The field target puts NonSerialized on each auto-property's backing field, so these tree
        /// links and edit lists are not stored; after deserialization they exist again only once
        /// ConstructTreeStructure has run.
        /// </summary>
        [field: NonSerialized]
        protected override Knot parent { get; set; }
        [field: NonSerialized]
        protected override SortedSet<Knot> children { get; set; }
        [field: NonSerialized]
        protected override SortedSet<Knot> variList { get; set; }
        [field: NonSerialized]
        protected override SortedSet<Knot> modiList { get; set; }
        [field: NonSerialized]
        protected override SortedSet<Knot> incompList { get; set; }

        #endregion

        #region 产生函数

        /// <summary>
        /// KnotTreeConnect is abstract and runs here through ConstructTreeStructure, so a derived
        /// override runs before the derived constructor body and cannot rely on anything that body
        /// sets.
        /// </summary>
        public InputDataWarehouse()
        {
            LastModifiedTime = DateTime.Now;
            Modified = true;
            ConstructTreeStructure();
            VersionUpdate();
        }
        /// <summary>
        /// Though Simulationdata is type of  "Knot",
        /// You should always only get it after you generate Database object by opening a database file.
        /// </summary>
        /// <returns></returns>
        internal static InputDataWarehouse GetInputDataWithSerialNumber(long sn, object DbInfo)
        {
            // A cache hit skips the database entirely. On a miss with a failed load, knot stays
            // null and the exception below is thrown.
            var cached = Knot.buffer.TryGetValue(sn, out Knot knot);
            if (!cached &&
                Replacement<InputDataWarehouse>.LoadSingleObjectFromDb(sn, out InputDataWarehouse input, DbInfo))
            {
                // Each loaded warehouse is cached, so a second request for the same serial number
                // returns the same instance.
                Knot.AddCache(input);
                return input;
            }
            if (knot is null)
                throw new Exception($"要提取的算例 {sn} 找不到了");
            return knot as InputDataWarehouse;
        }
        /// <summary>
        /// 旨在创建缓存
        /// </summary>
        public abstract void HookUp2Buffer();

        public abstract object DbInfo { get; }

        /// <summary>
        /// 为了使得DB得到需要保存的对象
        /// </summary>
        /// <returns></returns>
        public abstract List<object> GetInnerReplacement(Initiator purpose = Initiator.INNEROP);

        public bool IsSection => false;

        /// <summary>
        /// The warehouse's own dirty flag for the database, apart from the knots' edit markers.
        /// </summary>
        public new bool Modified { get; set; }

        /// <summary>
        /// 给有交互关系的Panel的list
        /// </summary>
        public List<Panel> InteractablePanel
        {
            get
            {
                var result = new List<Panel>();
                foreach (Knot panel in Children)
                {
                    if (panel is Panel pnl && pnl.Interactable)
                        result.Add(pnl);
                }
                return result;
            }
        }
        /// <summary>
        /// 赋予知识
        /// 保证缓存中得到知识
        /// </summary>
        protected abstract void KnotTreeConnect();
        protected abstract void KnotTreeDisconnect();

        /// <summary>
        /// Two warehouses never compare equal through this override, and differences is left
        /// unchanged.
        /// </summary>
        protected override bool Equal(Knot another, ref List<string> differences) { return false; }

        /// <summary>
        /// After do something like set value : "generate"/"deserialization",  need function to hook it to program.
        /// </summary>
        public void DataBaseInformationDistribute(object dbInfo)
        {
            // A null list is tolerated, and items that are not IReplacement are skipped without
            // error.
            var innerReplacement = GetInnerReplacement();
            if (!(innerReplacement is null))
            {
                foreach (var irp in innerReplacement)
                {
                    var repl = irp as IReplacement;
                    if (!(repl is null))
                    {
                        Console.WriteLine($"给{repl}-{repl.Key} 赋予database 信息: {dbInfo}");
                        repl.SetDataBaseInformation(dbInfo);
                    }
                }
            }
        }


        /// <summary>
        /// 假定不会循环引用
        /// 通过递归进行复制
        /// EntryPoint of DeepClone()
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        private void RecursiveDeepClone(object source, object dest, bool Connect2Source)
        {

            // Reflection reads every instance field of the runtime type, public or not;
            // array-typed fields are not descended into.
            var fieldInfos = source.GetType()
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (var fi in fieldInfos)
            {
                //如果不是数组类型而且是IReplacement类型则要继续clone内部成员
                if (!fi.FieldType.IsArray && fi.GetValue(source) is IReplacement from)
                {
                    // dest is expected to be a copy of source, so the same field on dest holds the
                    // counterpart object that receives DataClone before its own fields are walked.
                    var to = (IReplacement)fi.GetValue(dest);
                    to.DataClone(from, Connect2Source);

                    //递归处理内部成员
                    RecursiveDeepClone(from, to, Connect2Source);
                }
            }
        }

        /// <summary>
        /// EntryPoint of RecursiveDeepClone()
        /// </summary>
        /// <returns></returns>
        internal InputDataWarehouse DeepClone(bool Connect2Source)
        {
            // The binary copy duplicates the whole graph; the steps below then detach it from the
            // knot cache mapping, let each IReplacement copy itself from its source counterpart,
            // and reconnect.
            var data = Method.DeepCopyByBinary(this);            
                     
            //需要清除知识体系对现有算例数据的缓存映射
            data.KnotTreeDisconnect();            
            RecursiveDeepClone(this, data, Connect2Source);
            data.KnotTreeConnect();

            if(Connect2Source)
            {
                //如果是复制的是对数据的引用
                //还是将集合修改集合中的各成员清除
                //因为这些成员是对应引用的成员。
                var modiList = data.GetModiList();
                if (modiList != null && modiList.Count != 0)
                {
                    // The set is copied to an array first because RemoveModi changes the set, and
                    // removing while iterating the set directly would make the foreach throw.
                    var modis= new Knot[modiList.Count];
                    modiList.CopyTo(modis, 0);
                    foreach(var knot in modis)
                        data.RemoveModi(knot);
                }                
            }
            return data;
        }
        #endregion

        #region 算法
        /// <summary>
        /// context.Context carries the database information; it is distributed before the tree is
        /// rebuilt, so replacements have it when KnotTreeConnect runs.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            Console.WriteLine($"input反序列化，传入参数：{context.Context}");
            DataBaseInformationDistribute(context.Context);
            ConstructTreeStructure();
        }
        /// <summary>
        /// 在总体算法之前需要将"子节点"链路还原，但算例树对象中本身就是有子节点的啊。
        /// 其实并不有，因为不要序列化直接传递数据，例如类放在父节点链表中，我们希望还原树结构的时候从根开始。
        /// 一旦开始需要考虑区域类型节点的覆盖性问题。
        /// </summary>
        private void ConstructTreeStructure()
        {
            // Setting Root to this before KnotTreeConnect gives the knots being connected a root
            // to refer to.
            Root = this;
            KnotTreeConnect();
        }
        #endregion

        #region 算法需要的辅助函数
        /// <summary>
        /// Each change to the edit list also stamps LastModifiedTime and sets the warehouse's own
        /// dirty flag.
        /// </summary>
        internal override void AddModi(Knot knot)
        {
            base.AddModi(knot);
            LastModifiedTime = DateTime.Now;
            Modified = true;
        }
        internal override void RemoveModi(Knot knot)
        {
            base.RemoveModi(knot);
            LastModifiedTime = DateTime.Now;
            Modified = true;
        }
        #endregion

        #region 算法
        /** ---
         *  对于算例来说，提交前的逻辑检查及跳转
         *  备注：这是算法，但并非算例本身所拥有的
         *  ---
         *  1、  每一个工况独立执行逻辑检查
         *  2、  跳转到数据完整性为False的工况 
         *  3、  若算例数据完整性为False，遍历全部Panel的Key
         *  4、  获取出所有的数据完整性为False的标签。
         *  5、  跳转到数据完整性为False的Key，控制视图为增加数据（该按钮要可用）
         *  6、  在默认视图中
         *       对在On状态的可独立的标签，提示删除按钮可用（选中为On项目的Remove按钮可用）
         *       其他状态的按钮根据数据完整性和逻辑检查情况给予提示。
         */

        /// <summary>
        /// 逻辑检查
        /// </summary>
        public void LogicCheck()
        {
            // Only Panel children are checked; other child types are ignored.
            if (Children is null)
            {
                return;
            }
            foreach (var child in Children)
            {
                if (child is Panel panel)
                {
                    panel.LogicCheck();
                }
            }
        }
        /// <summary>
        /// 逻辑完整性检查
        /// </summary>
        /// <returns></returns>
        public override bool IntegrityCheck()
        {
            // The non-short-circuit &= keeps every child checked after one fails; with no children
            // the result is true.
            bool isCompleted = true;
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    isCompleted &= (child as Section).IntegrityCheck();
                }
            }
            return isCompleted;
        }
        /// <summary>
        /// 算例的遍历函数入口
        /// </summary>
        /// <returns></returns>
        public override bool Implement(OutputDataWarehouse output)
        {
            // As in IntegrityCheck, every child runs even after one returns false, and a null
            // child list yields true.
            bool implemented = true;
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    implemented &= (child as Section).Implement(output);
                }
            }
            return implemented;
        }
        #endregion

        public DateTime PracticalStartTime { get; set; }

        public DateTime LastModifiedTime { get; internal set; }

        public override KnotObjType Category { get => KnotObjType.INPUTWAREHOUSE; }

        public override int OptionId
        {
            // A warehouse always reports option 0.
            get => 0;
        }

        public abstract UnitSystem.Measurement Locate2ObservedStatisticsQuantityMeasurement(string variableStr);
    }
}
