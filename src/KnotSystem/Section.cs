/*
 * Abstract section knot that keeps an ordered linked list of entities next to its sorted tree
 * children. It combines the entities' integrity checks and output. Its rationality and enable
 * flags decide whether it is effective and whether its subtree is validated. Entities are added
 * and removed by list node, which reparents them and records the change as a modification on a
 * derived section. GetSealedSectionWithSerialNumber fetches a section through the shared cache,
 * goes to the data store on a miss, and returns DeepCopyByBinary of the cached knot.
 */
using System;
using System.Collections.Generic;
using BRABEREN.Core;
using BRABEREN.Management;
using BRABEREN.Utils;

namespace BRABEREN.KnotSystem
{
    [Serializable]
    public abstract class Section: Knot, IIdentity, ILogicSupport, IImplementSupport
    {

        /// <summary>
        /// 当Rational == false时，提供Section禁用原因
        /// </summary>
        protected List<string> prohibitionReason;
        public abstract void LogicCheck();
        public abstract string InspirationConstruct();
        public abstract void SetOptionState(int id, bool state, LinkedListNode<Entity> location = null);



        private bool rational = true;
        private bool enable = true;

        /// <summary>
        /// Holds insertion order, which Children cannot keep because it is sorted by TypeId and
        /// serial number. AddEntity also makes each entity a child.
        /// </summary>
        private LinkedList<Entity> entity = new LinkedList<Entity>();

        public Section()
        {
            
        }

        #region 内化
        public virtual bool IntegrityCheck()
        {
            // && short-circuits, so the checks stop at the first failing entity. An empty list
            // yields true.
            bool flag = true;
            foreach (var item in entity)
            {
                flag = flag && item.IntegrityCheck();
            }
            return flag;
        }
        public virtual bool Implement(OutputDataWarehouse output)
        {
            bool flag = true;
            foreach (var item in entity)
            {
                // After one entity's Implement returns false, the later entities are not called.
                flag = flag && item.Implement(output);
            }
            return flag;
        }


        #endregion

        public override void Validation()
        {
            if (!Rational) return;//不参与逻辑运算的元素，不检查子节点 // MOD 20210404
            base.Validation();
        }

        /// <summary>
        /// 剧本可用的线索（非card片段、公安部门局限线索）
        /// </summary>
        public virtual bool Interactable
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// 测试结果，是否理性
        /// </summary>
        public bool Rational
        {
            get
            {
                return rational;
            }
            protected set
            {
                if (rational == value) return;
                rational = value;
                PropertyChangedNotify("Rational");
            }
        }

        /// <summary>
        /// 手动禁用选项
        /// </summary>
        public bool Enable
        {
            get
            {
                return enable;
            }
            protected set
            {
                if (enable == value) return;
                enable = value;
                PropertyChangedNotify("Enable");
            }
        }


        /// <summary>
        /// 当Rational == false时，提供Section禁用原因
        /// </summary>
        public List<string> ProhibitionReason
        {
            get
            {
                return prohibitionReason;
            }
        }

        internal override bool Effective
        {
            get
            {
                // Reads the fields directly. Either flag being false makes this section, and every
                // entry tracked under it, non-effective.
                if (!rational || !enable) return false;
                return base.Effective;
            }
        }

        /// <summary>
        /// Returns false and adds no text, unless overridden.
        /// </summary>
        protected override bool Equal(Knot another, ref List<string> differences)
        {
            return false;
        }




        #region 序列管理
        public int EntitySize()
        {
            return entity.Count;
        }
        public LinkedListNode<Entity> Begin()
        {
            return entity.First;
        }
        public LinkedListNode<Entity> End()
        {
            return entity.Last;
        }


        public void AddEntity(Entity source, LinkedListNode<Entity> location = null)
        {
            // With no location the entity goes after the current last node, and into an empty list
            // it goes through AddLast. An explicit location inserts after that node, not before
            // it.
            if (location == null) location = entity.Last;//默认尾插
            if (location != null)
            {
                entity.AddAfter(location, source);
            }
            else
            {
                entity.AddLast(source);
            }
            // Setting Parent merges the entity's tracked entries upward. On a derived section the
            // entity then marks itself modified, which does nothing if the entity is original.
            source.Parent = this;
            if (!IsOriginal)
            {
                source.AddModi();
            }
        }



        public void RemoveEntity(LinkedListNode<Entity> location)
        {
            if (location == null) return;
            // A section with one entity or none keeps it. The node must belong to this list,
            // otherwise LinkedList.Remove throws.
            if (EntitySize() <= 1) return;
            // Detaching first withdraws the entity's tracked entries. The section then records
            // itself as modified, which is ignored on an original.
            location.Value.Parent = null;
            entity.Remove(location);
            AddModi();
        }
        #endregion


        #region 线索
        //从缓存中获取，若缓存中没有则从数据仓库加载
        internal static Knot GetSealedSectionWithSerialNumber(long sn, object DbInfo)
        {
            Knot result;
            // The store is queried only on a cache miss. A loaded section is passed to AddCache,
            // which caches it if it is not original, along with its uncached derived descendants.
            if (!buffer.TryGetValue(sn, out result)&&
                Replacement<Section>.LoadSingleObjectFromDb(sn, out Section source, DbInfo))
            {
                AddCache(source);
                result = source;
            }
            if (result != null)
            {
                return result.DeepCopyByBinary();
            }
            // Reached only when the cache misses and the load fails.
            throw new Exception($"要提取的Section {sn} 找不到了");
        }


        /// <summary>
        /// 剧本可用的线索（非card片段、公安部门局限线索）
        /// </summary>
        public List<Option> InteractableOption
        {
            get
            {
                var result = new List<Option>();
                if (Children == null) return result;
                // Keeps only direct Option children that are interactable. With no children it
                // returns an empty list.
                foreach (var child in Children)
                {
                    if (child is Option temp && temp.Interactable)
                    {
                        result.Add(temp);
                    }
                }
                return result;
            }
        }



        #endregion
        public virtual bool Customized
        {
            get { return false; }
        }


        #region 重要流程管控
        /// <summary>
        /// Only parent is left out of binary serialization, so a serialized section keeps its
        /// children and tracked sets but not its link upward.
        /// </summary>
        [field: NonSerialized]
        protected override Knot parent { get; set; }
        protected override SortedSet<Knot> children { get; set; }
        protected override SortedSet<Knot> variList { get; set; }
        protected override SortedSet<Knot> modiList { get; set; }
        protected override SortedSet<Knot> incompList { get; set; }
        #endregion

        #region ISection Members
        public virtual bool IsSection
        {
            get { return true; }
        }

        public void DataBaseInformationDistribute(object dbInfo)
        {
            return;
        }

        /// <summary>
        /// Returns null, not an empty list, unless overridden.
        /// </summary>
        public virtual List<object> GetInnerReplacement(Initiator purpose = Initiator.SaveInDb)
        {
            return null;
        }
        #endregion
    }

}
