/*
 * Builds a tree of knots in which each node keeps sets of the variable, modified and incomplete
 * knots at or below it. Registering or removing an entry on a node repeats the step on its parent,
 * and so on up the tree. Attaching or detaching a subtree through Parent merges the child's sets
 * into the new ancestors or withdraws them from the old ones. A knot holding the empty serial
 * number is a sealed original, and a derived knot gets a generated serial number. A derived knot
 * finds its sealed source through a static cache keyed by serial number, and serializing or
 * rejecting modifications relies on that lookup.
 */
using BRABEREN.Core;
using BRABEREN.Management;
using BRABEREN.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BRABEREN.KnotSystem
{
    [Serializable]
    public abstract class Knot:IDisposable, INotifyPropertyChanged
    {
        private long serialNumber;
        /// <summary>
        /// Not serialized, so a binary copy resolves its source again from the cache on first read.
        /// </summary>
        [NonSerialized]
        private Knot sourceBuffer;
        /// <summary>
        /// Makes disposal run once, so a second Dispose leaves the tracked sets untouched.
        /// </summary>
        private bool disposed;

        public Knot()
        {
            // The empty serial number marks a sealed original; IsOriginal compares against it, so
            // any other value means a derived, editable copy.
            serialNumber = SerialNumberGenerator.EmptySN;
        }
        //注意调用会触发notify的子类定义需慎重
        public Knot(string nameStr) : this()
        {
            Name = nameStr;
        }

        public long SerialNumber
        {
            get
            {
                return serialNumber;
            }
        }

        /// <summary>
        /// After this call the knot is no longer original, and later cache lookups and comparer
        /// ordering use the new number.
        /// </summary>
        internal void VersionUpdate()
        {
            serialNumber = SerialNumberGenerator.GetNew();
        }

        public bool IsOriginal
        {
            get
            {
                return serialNumber == SerialNumberGenerator.EmptySN;
            }
        }

        #region 缓存管理
        /// <summary>
        /// Static, so one cache is shared by all knots in the process. AddCache only inserts knots
        /// that are not original.
        /// </summary>
        [NonSerialized]
        protected static Dictionary<long, Knot> buffer = new Dictionary<long, Knot>();
        
        /// <summary>
        /// Resolves the sealed counterpart of a derived knot. It first checks the cache. On a miss
        /// it loads the nearest enclosing DESK or CLUE section from the store and then checks the
        /// cache again.
        /// </summary>
        private static Knot GetCacheKnot(Knot DerivedKnot)
        {
            if (buffer.TryGetValue(DerivedKnot.SerialNumber, out Knot source))
            {
                return source;
            }

            long SectionSerialNumber = 0;
            string SectionNameStr = "";
            Knot SideKnot = DerivedKnot.Parent;
            while (SideKnot != null && SideKnot != SideKnot.Root)
            {
                if (SideKnot.Category == KnotObjType.DESK ||
                    SideKnot.Category == KnotObjType.CLUE)
                {
                    SectionSerialNumber = SideKnot.SerialNumber;
                    SectionNameStr = SideKnot.Name;
                    break;
                }
                SideKnot = SideKnot.Parent;
            }
            // Without a DESK or CLUE ancestor there is nothing to load, so null is returned and
            // SourceBuffer is retried on its next read.
            if (SideKnot == null) return null;

            //从数据仓库临时加载所需的指定Section条目
            var DbInfo = DerivedKnot.Root.DbInfo;
            // The returned section is not used. The call matters because loading a section caches
            // it together with its derived descendants, which lets the second lookup succeed.
            Section.GetSealedSectionWithSerialNumber(SectionSerialNumber, DbInfo);
            if (buffer.TryGetValue(DerivedKnot.SerialNumber, out source))
            {
                return source;
            }
            throw new Exception($"要提取的Knot {SectionSerialNumber} - {SectionNameStr} 找不到了");
        }

        /// <summary>
        /// Empties the shared cache. SourceBuffer values already resolved stay set on their knots.
        /// </summary>
        public static void CleanUp()
        {
            buffer.Clear();
        }

        //递归地将Knot及它的子Knot缓存
        protected static void AddCache(Knot knot)
        {
            // A knot is added only when it is both uncached and not original, and only an added
            // knot has its children visited. So an already cached or original knot ends the
            // descent, except PANEL and NULL knots, which are always descended into.
            bool added = false;
            if (!buffer.ContainsKey(knot.SerialNumber) && !knot.IsOriginal)
            {
                //如果该对象未被缓存，那么将这个对象缓存
                buffer.Add(knot.SerialNumber, knot);
                added = true;
            }
            else if (knot.Category == KnotObjType.PANEL || knot.Category == KnotObjType.NULL)
            {
                //Panel或NULL级对象，数量为定值，序号恒定，但内部信息会随着操作不断变化，特意更新其缓存
                added = true;
            }

            if (added && knot.Children != null)
            {
                foreach (var child in knot.Children)
                {
                    AddCache(child);
                }
            }
        }
        #endregion 缓存管理结束



        protected abstract bool Equal(Knot another, ref List<string> differences);
        /// <summary>
        /// Default validation just recurses through the children. Section overrides it to skip the
        /// subtree of a section that is not rational.
        /// </summary>
        public virtual void Validation()//检测super - root群组的关系是否正常，初始化完整性
        {
            if (Children == null) return;
            foreach (var child in Children)
            {
                child.Validation();
            }
        }



        /// <summary>
        /// Collects reasons from this node if it is itself listed as incomplete; otherwise
        /// descends into every child, of which only the incomplete ones add reasons.
        /// </summary>
        public void IncorrectReasons(ref List<string> incorrectReasons)
        {
            // incompList includes this node whenever it is incomplete, so a null list means
            // nothing at or below this node is incomplete.
            if (incompList == null) return;
            if (incompList.Contains(this))
            {
                incorrectReasons.AddRange(this.SelfIncorrectReasons);
            }
            else
            {
                foreach (var child in Children)
                {
                    child.IncorrectReasons(ref incorrectReasons);
                }
            }
        }

        /// <summary>
        /// Set by AddIncomp(List&lt;string&gt;) and cleared by RemoveIncomp(). IncorrectReasons
        /// reads it.
        /// </summary>
        private List<string> SelfIncorrectReasons { get; set; }


        public Knot SourceBuffer
        {
            get
            {
                // An original is its own source, so it gets null. A derived knot memoizes the
                // lookup, but a null result is not memoized.
                if (sourceBuffer == null)
                {
                    if (IsOriginal) return null;
                    sourceBuffer = GetCacheKnot(this);
                }
                return sourceBuffer;
            }
            internal set
            {
                sourceBuffer = value;
            }
        }

        public abstract KnotObjType Category { get; }



        #region 重要流程管控
        /// <summary>
        /// Subclasses provide the storage, which lets each one decide what binary serialization
        /// keeps. CompleteKnot keeps all five, Section drops only parent, and Panel drops all five.
        /// </summary>
        protected abstract Knot parent { get; set; }
        protected abstract SortedSet<Knot> children { get; set; }
        protected abstract SortedSet<Knot> variList { get; set; }
        protected abstract SortedSet<Knot> modiList { get; set; }
        protected abstract SortedSet<Knot> incompList { get; set; }
        #endregion




        #region 引用计数器控制中枢
        /// <summary>
        /// Keeps event subscribers out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void PropertyChangedNotify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Withdraws this knot from its own three tracked sets and from every ancestor's, but
        /// leaves it attached to its parent.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                RemoveVari(this);
                RemoveModi(this);
                RemoveIncomp(this);
                disposed = true;
            }
        }
        void IDisposable.Dispose()
        {
            Dispose(true);
        }
        #endregion




        public string Name { get; protected set; }

        [NonSerialized]
        private string fullName;
        /// <summary>
        /// Computed once and cached, and not serialized. The root gets its bare name. Otherwise the
        /// parent's full name is joined with a dot, so parent "A" and child "B" give "A.B". A knot
        /// with no parent that is not the root gets null, and the name is computed again on the
        /// next read.
        /// </summary>
        public string FullName
        {
            get
            {
                if (fullName == null)
                {
                    if (Root == this)
                    {
                        fullName = Name;
                    }
                    else if (Parent != null)
                    {
                        fullName = Parent.FullName + "." + Name;
                    }
                }
                return fullName;
            }
        }

        private string tag;
        public string Tag
        {
            get
            {
                return tag;
            }
            set
            {
                // The static String.Equals treats two nulls as equal, so setting null again raises
                // no notification.
                if (String.Equals(this.tag, value)) return;
                this.tag = value;
                this.PropertyChangedNotify("Tag");
            }
        }

        [NonSerialized]
        private InputDataWarehouse root;
        /// <summary>
        /// Only ancestors are checked here. Subclasses add their own flags on top, as Section and
        /// Entity do.
        /// </summary>
        internal virtual bool Effective
        {
            get
            {
                for(Knot target = parent; target != null; target = target.parent)
                {
                    if (!target.Effective) return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Resolved lazily from the nearest ancestor that has a Root and then cached. The Parent
        /// setter clears the cache so it is looked up again after a move. The setter lets the top
        /// node be assigned directly.
        /// </summary>
        public InputDataWarehouse Root
        {
            get
            {
                if (root == null && parent != null)
                {
                    Knot knotParent = parent;
                    while (knotParent != null)
                    {
                        if (knotParent.Root != null)
                        {
                            root = knotParent.Root;
                            break;
                        }
                        knotParent = knotParent.parent;
                    }
                }
                return root;
            }
            set
            {
                root = value;
            }
        }

        public Knot Parent
        {
            get
            {
                return parent;
            }
            set
            {
                // The order matters. Detaching first removes this subtree's tracked entries from
                // the old ancestors. Attaching afterwards merges them into the new ancestors.
                if (value == parent) return;
                if (parent != null)
                {
                    parent.RemoveChild(this);
                }
                parent = value;
                root = null;
                if (parent != null)
                {
                    parent.AddChild(this);
                }
            }
        }

        /// <summary>
        /// The children set is created on first use with the shared comparer, and a child already
        /// present is ignored. Each of the child's tracked entries is then added here, and from
        /// here it propagates further up. Modification entries stop at the first original ancestor.
        /// </summary>
        internal void AddChild(Knot child)
        {
            if (children == null)
            {
                children = new SortedSet<Knot>(comparer);
            }
            if (children.Contains(child)) return;
            children.Add(child);


            var tempList = child.GetVariList();
            if (tempList != null && tempList.Count > 0)
            {
                foreach (var vari in tempList)
                {
                    AddVari(vari);
                }
            }

            tempList = child.GetModiList();
            if (tempList != null && tempList.Count > 0)
            {
                foreach (var modi in child.modiList)
                {
                    AddModi(modi);
                }
            }

            tempList = child.GetIncompList();
            if (tempList != null && tempList.Count > 0)
            {
                foreach (var item in child.incompList)
                {
                    this.AddIncomp(item);
                }
            }
        }

        /// <summary>
        /// Tracked entries are withdrawn before the child leaves the set.
        /// </summary>
        protected void RemoveChild(Knot child)
        {
            if (!children.Contains(child)) return;


            var tempList = child.GetVariList();
            if (tempList != null && tempList.Count > 0)
            {
                foreach (var vari in tempList)
                {
                    this.RemoveVari(vari);
                }
            }

            tempList = child.GetModiList();
            if (tempList != null && tempList.Count > 0)
            {
                foreach (var modi in child.modiList)
                {
                    this.RemoveModi(modi);
                }
            }

            tempList = child.GetIncompList();
            if (tempList != null && tempList.Count > 0)
            {
                foreach (var item in child.incompList)
                {
                    RemoveIncomp(item);
                }
            }

            children.Remove(child);
            // An empty set becomes null, so Children returns null for a leaf and callers must
            // check for it.
            if (children.Count == 0) children = null;
        }

        public SortedSet<Knot> Children
        {
            get
            {
                return children;
            }
        }


        private static int TypeIdCache = 1;
        /// <summary>
        /// By default a knot inherits its parent's TypeId, and a parentless knot gets -1.
        /// </summary>
        public virtual int TypeId
        {
            get
            {
                if (Parent == null)
                {
                    return -1;
                }
                return this.Parent.TypeId;
            }
        }
        /// <summary>
        /// Returns multiples of 1000 from a static counter that starts at 1. The first call returns
        /// 1000, the second 2000.
        /// </summary>
        protected static int GetNewTypeId()
        {
            return 1000 * (TypeIdCache++);
        }

        /// <summary>
        /// One shared comparer orders every tracked set and every children set.
        /// </summary>
        private static KnotComparerExtension comparer = new KnotComparerExtension();




        /// <summary>
        /// Iterates a snapshot, because each removal propagates up to this node and changes
        /// variList or sets it to null.
        /// </summary>
        public void ClearVaris()
        {
            if (variList == null) return;
            foreach(var knot in variList.ToArray())
            {
                knot.RemoveVari(knot);
            }
        }

        public int VariablesCount
        {
            get
            {
                // Counts only effective entries. An entry under a disabled or irrational ancestor
                // stays in the set but is not counted.
                if (variList == null) return 0;
                int result = 0;
                foreach(var knot in variList)
                {
                    if (knot.Effective) result += 1;
                }
                return result;
            }
        }

        public SortedSet<Knot> GetVariList()
        {
            return variList;
        }

        protected void AddVari()
        {
            AddVari(this);
        }

        protected void RemoveVari()
        {
            RemoveVari(this);
        }

        /// <summary>
        /// Notifies and propagates to the parent only when the knot is newly added, so a duplicate
        /// stops the walk.
        /// </summary>
        private void AddVari(Knot knot)
        {
            if(variList == null)
            {
                variList = new SortedSet<Knot>(comparer);
            }
            if (!variList.Contains(knot))
            {
                variList.Add(knot);
                PropertyChangedNotify("VariablesCount");
                if (this.Parent != null)
                {
                    this.Parent.AddVari(knot);
                }
            }
        }

        private void RemoveVari(Knot knot)
        {
            if (variList == null) return;
            if (variList.Remove(knot))
            {
                PropertyChangedNotify("VariablesCount");
                if (this.Parent != null)
                {
                    this.Parent.RemoveVari(knot);
                }
            }

            // An empty set becomes null, so a null list and an empty list mean the same.
            if (variList.Count == 0)
            {
                variList = null;
            }
        }




        public virtual bool Modified
        {
            get
            {
                return ModificationsCount > 0;
            }
            // The assigned value is not read, so any assignment clears modifications. On a derived
            // knot with none recorded it returns without a version update. Otherwise it removes
            // its own entry, or clears each modified descendant through a snapshot, and then takes
            // a new serial number. An original takes a new serial number and repeats the step on
            // every child, so the whole subtree becomes derived.
            set
            {
                if (!IsOriginal)
                {
                    if (modiList == null || modiList.Count == 0)
                    {
                        return;
                    }

                    if (modiList.Contains(this))
                    {
                        this.RemoveModi();
                    }
                    else
                    {
                        foreach (Knot child in modiList.ToArray())
                        {
                            child.Modified = false;
                        }
                    }

                    VersionUpdate();
                }
                else
                {
                    VersionUpdate();
                    if (Children == null) return;
                    foreach (var child in Children)
                    {
                        child.Modified = false;
                    }
                }
            }
        }

        public int ModificationsCount
        {
            get
            {
                if (modiList == null) return 0;
                int result = 0;
                foreach (var knot in modiList)
                {
                    if (knot.Effective) result += 1;
                }
                return result;
            }
        }

        public SortedSet<Knot> GetModiList()
        {
            return modiList;
        }

        public void AddModi()
        {
            this.AddModi(this);
        }

        public void RemoveModi()
        {
            this.RemoveModi(this);
        }

        /// <summary>
        /// Originals never record modifications, so propagation also stops at the first original
        /// ancestor.
        /// </summary>
        internal virtual void AddModi(Knot knot)
        {
            if (IsOriginal) return;
            if (modiList == null)
            {
                modiList = new SortedSet<Knot>(comparer);
            }
            if (!modiList.Contains(knot))
            {
                modiList.Add(knot);
                PropertyChangedNotify("ModificationsCount");
                if (this.Parent != null)
                {
                    this.Parent.AddModi(knot);
                }
            }
        }

        internal virtual void RemoveModi(Knot knot)
        {
            if (IsOriginal) return;
            if (modiList == null) return;
            if (modiList.Remove(knot))
            {
                PropertyChangedNotify("ModificationsCount");
                if (this.Parent != null)
                {
                    this.Parent.RemoveModi(knot);
                }
            }
            if (modiList.Count == 0)
            {
                modiList = null;
            }
        }

        /// <summary>
        /// A knot that is itself modified compares its whole self against its cached source, and
        /// Equal appends the differences. Otherwise the method recurses into each modified
        /// descendant.
        /// </summary>
        internal void SerializeModis(ref List<string> modifications2base)
        {
            if (IsOriginal || modiList == null || modiList.Count == 0) return;
            if (modiList.Contains(this))
            {
                this.Equal(this.SourceBuffer, ref modifications2base);
                return;
            }
            else
            {
                foreach (var knot in modiList)
                {
                    knot.SerializeModis(ref modifications2base);
                }
            }
        }

        /// <summary>
        /// A modified knot is replaced under the same parent by the result of DeepCopyByBinary on
        /// its source. Detaching first withdraws its tracked entries from its ancestors.
        /// </summary>
        public void RejectModis()
        {
            if (IsOriginal || modiList == null || modiList.Count == 0) return;
            if (modiList.Contains(this))
            {
                //无论Server还是Client，都会用到本方法撤销Section的编辑操作，一般来说，Section则会一直保持原始值不进行编辑
                var parent0 = this.Parent;
                // The source is found through the parents, so it is looked up before detaching.
                var source = this.SourceBuffer;
                this.Parent = null;
                source.DeepCopyByBinary().Parent = parent0;
                return;
            }
            else
            {
                // Uses a snapshot, because each rejection detaches knots and shrinks modiList.
                foreach (var knot in modiList.ToArray())
                {
                    knot.RejectModis();
                }
            }
        }




        public int IncomplicationsCount
        {
            get
            {
                if (incompList == null) return 0;
                int result = 0;
                foreach (var knot in incompList)
                {
                    if (knot.Effective) result += 1;
                }
                return result;
            }
        }

        public SortedSet<Knot> GetIncompList()
        {
            return incompList;
        }

        /// <summary>
        /// Stores this knot's own reasons and then registers it as incomplete up the tree.
        /// RemoveIncomp clears both.
        /// </summary>
        protected void AddIncomp(List<string> SelfIncorrectReasons)
        {
            this.SelfIncorrectReasons = SelfIncorrectReasons;
            this.AddIncomp(this);
        }

        protected void RemoveIncomp()
        {
            this.SelfIncorrectReasons = null;
            this.RemoveIncomp(this);
        }

        private void AddIncomp(Knot knot)
        {
            if (incompList == null)
            {
                incompList = new SortedSet<Knot>(comparer);
            }
            if (!incompList.Contains(knot))
            {
                incompList.Add(knot);
                PropertyChangedNotify("IncomplicationsCount");
                if (this.Parent != null)
                {
                    this.Parent.AddIncomp(knot);
                }
            }
        }

        private void RemoveIncomp(Knot knot)
        {
            if (incompList == null) return;
            if (incompList.Remove(knot))
            {
                PropertyChangedNotify("IncomplicationsCount");
                if (this.Parent != null)
                {
                    this.Parent.RemoveIncomp(knot);
                }
            }

            if (incompList.Count == 0)
            {
                incompList = null;
            }
        }
    }

    /// <summary>
    /// Backs the five abstract properties with ordinary auto-properties, so all of them are
    /// included in binary serialization.
    /// </summary>
    [Serializable]
    public abstract class CompleteKnot : Knot
    {
        public CompleteKnot()
        {
        }
        //注意调用会触发notify的子类定义需慎重
        public CompleteKnot(string nameStr): base(nameStr)
        {
        }

        protected override Knot parent { get; set; }
        protected override SortedSet<Knot> children { get; set; }
        protected override SortedSet<Knot> variList { get; set; }
        protected override SortedSet<Knot> modiList { get; set; }
        protected override SortedSet<Knot> incompList { get; set; }
    }
}
