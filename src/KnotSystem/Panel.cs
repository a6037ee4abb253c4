/*
 * Container section that takes a generated serial number when it is constructed. It lists its
 * interactable clue and desk children and forwards LogicCheck to child sections. It turns option
 * state, inspiration text, integrity checks and output into no-ops that succeed. All five tree and
 * tracking properties are non-serialized, so a binary copy of a panel carries no parent, no
 * children and no tracked sets.
 */
using System;
using System.Collections.Generic;

namespace BRABEREN.KnotSystem
{
    [Serializable]
    public abstract class Panel : Section
    {
        private bool expanded;

        public Panel():base()
        {
            // Because of this call, IsOriginal is false for every panel, so AddModi is not ignored
            // for it and AddCache can cache it.
            VersionUpdate();//标准ID从零开始而非Knot标准的9
        }

        public bool Expanded
        {
            get
            {
                return expanded;
            }
            set
            {
                if (expanded == value) return;
                expanded = value;
                this.PropertyChangedNotify("Expanded");
            }
        }

        /// <summary>
        /// 剧本可用的线索（非card片段、公安部门局限线索）
        /// </summary>
        public List<Section> InteractableClue
        {
            // Keeps only direct Section children that are interactable and of category CLUE. With
            // no children it returns an empty list, never null.
            get
            {
                var result = new List<Section>();
                if (Children == null) return result;
                foreach (var child in Children)
                {
                    if (child is Section temp && temp.Interactable && temp.Category == KnotObjType.CLUE)
                    {
                        result.Add(temp);
                    }
                }
                return result;
            }
        }


        /// <summary>
        /// 剧本可用的线索（非card片段、公安部门局限线索）
        /// </summary>
        public List<Section> InteractableDesk
        {
            // Same filter as InteractableClue, but for category DESK.
            get
            {
                var result = new List<Section>();
                if (Children == null) return result;
                foreach (var child in Children)
                {
                    if (child is Section temp && temp.Interactable && temp.Category == KnotObjType.DESK)
                    {
                        result.Add(temp);
                    }
                }
                return result;
            }
        }



        #region 容器化Panel不需逻辑锁定
        public override void SetOptionState(int id, bool state, LinkedListNode<Entity> location = null)
        {
        }

        public override string InspirationConstruct()
        {
            return "";
        }

        /// <summary>
        /// Only direct Section children are checked, and each Section's own LogicCheck handles its
        /// subtree.
        /// </summary>
        public override void LogicCheck()
        {
            if (Children == null) return;
            foreach (var child in Children)
            {
                if (child is Section temp)
                {
                    temp.LogicCheck();
                }
            }
        }
        #endregion


        #region 容器化桌面无内化
        public override bool IntegrityCheck()
        {
            return true;
        }
        public override bool Implement(OutputDataWarehouse output)
        {
            return true;
        }
        #endregion
        public override KnotObjType Category
        {
            get
            {
                return KnotObjType.PANEL;
            }
        }

        #region 重要流程管控
        /// <summary>
        /// Makes all tree links and tracked sets transient, unlike Section, which drops only
        /// parent.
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
    }
}
