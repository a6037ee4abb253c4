/*
 * Abstract option knot placed under a Section. It carries rationality and enable flags with change
 * notifications, plus an activation flag that reads false unless both the option and a Section
 * parent are rational. Requests to change activation go to the parent Section by index rather than
 * setting the flag directly.
 */
using System;
using System.Collections.Generic;

namespace BRABEREN.KnotSystem
{
    [Serializable]
    public abstract class Option : CompleteKnot, ILogicSupport
    {
        protected List<string> prohibitionReason;

        private bool rational = true;
        private bool enable = true;
        protected Option()
        {
        }

        public abstract void LogicCheck();



        /// <summary>
        /// Reports no difference and adds nothing, so options contribute no text when modifications
        /// are serialized.
        /// </summary>
        protected override bool Equal(Knot another, ref List<string> differences)
        {
            return true;
        }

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
        /// 当Rational == false时，提供Option禁用原因
        /// </summary>
        public List<string> ProhibitionReason
        {
            get
            {
                return prohibitionReason;
            }
        }

        #region 选项禁用逻辑


        private bool isAct;
        /// <summary>
        /// 禁用表示该选项选中后，调式过程原地停滞。
        /// </summary>
        public bool IsAct
        {
            get
            {
                // Rationality overrides the stored flag, which is kept as it is and shows again
                // once rationality returns.
                if (parent is Section temp && !temp.Rational)//所有的关联上级往上都必须是理性的 // MOD 20210327
                {
                    return false;
                }
                if (!Rational) return false;//必须是理性的 // MOD 20210327
                return isAct;
            }
            set
            {
                if (isAct == value) return;
                isAct = value;
                PropertyChangedNotify("IsAct");
            }
        }


        /// <summary>
        /// The parent Section's SetOptionState decides the new state. Nothing happens without a
        /// Section parent, and a Panel parent ignores the call.
        /// </summary>
        public void ModifyActivationStatus(bool status)
        {
            if (Parent is Section temp)
            {
                temp.SetOptionState(Index, status);
            }
        }


        /// <summary>
        /// Only the getter is private, and ModifyActivationStatus reads it.
        /// </summary>
        protected int Index { private get; set; }

        #endregion

        public override KnotObjType Category
        {
            get
            {
                return KnotObjType.OPTION;
            }
        }
    }
}
