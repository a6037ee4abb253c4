/*
 * Abstract entity knot, named "ENTITY" and of category ENTITY. Subclasses supply the integrity
 * check, the output step and an option id. Its Enable flag sends a change notification only when
 * the value actually changes, and while it is false the entity stops being effective.
 */
using System;

namespace BRABEREN.KnotSystem
{
    [Serializable]
    public abstract class Entity : CompleteKnot, IImplementSupport
    {
        public Entity() : base("ENTITY")
        {

        }

        public abstract bool IntegrityCheck();

        public abstract bool Implement(OutputDataWarehouse output);
        public abstract int OptionId { get; }

        private bool enable = true;
        /// <summary>
        /// 条目激活状态
        /// </summary>
        public bool Enable
        {
            get
            {
                return enable;
            }
            set
            {
                if (enable == value) return;
                enable = value;
                PropertyChangedNotify("Enable");
            }
        }

        /// <summary>
        /// A disabled entity is left out of every ancestor's variable, modification and
        /// incompleteness counts. An enabled one is still effective only if every ancestor is
        /// effective.
        /// </summary>
        internal override bool Effective
        {
            get
            {
                if (!Enable) return false;
                return base.Effective;
            }
        }

        public override KnotObjType Category
        {
            get
            {
                return KnotObjType.ENTITY;
            }
        }
    }
}
