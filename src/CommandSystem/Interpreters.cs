/*
 * Holds the nodes of the expression tree that Expression.Interpreter builds. Excute evaluates a
 * node by first evaluating its children against the same IMeasurementInquirer and then combining
 * their Measurements. The four arithmetic nodes use Measurement operators and the rest use
 * Measurement static functions. TerminalInterpreter leaves cache their Measurement.
 * DiscardInterpretation walks the whole tree but clears only variable leaves, so the next Excute
 * looks variables up again while number leaves keep their value.
 */
using System;
using BRABEREN.UnitSystem;

namespace BRABEREN.CommandSystem
{
    [Serializable]
    abstract class UnaryInterpreter : IArithmeticInterpreter
    {
        /// <summary>
        /// The single child subtree; DiscardInterpretation forwards to it unconditionally, so a
        /// null child throws there.
        /// </summary>
        protected IArithmeticInterpreter parameter;
        public abstract Measurement Excute(IMeasurementInquirer context);
        internal UnaryInterpreter(IArithmeticInterpreter parameter){ this.parameter = parameter; }
        public void DiscardInterpretation()
        {
            parameter.DiscardInterpretation();
        }
    }

    [Serializable]
    abstract class BinaryInterpreter : IArithmeticInterpreter
    {
        /// <summary>
        /// Operand subtrees; both are evaluated on every Excute and both are cleared by
        /// DiscardInterpretation.
        /// </summary>
        protected IArithmeticInterpreter left, right;
        public abstract Measurement Excute(IMeasurementInquirer context);
        internal BinaryInterpreter(IArithmeticInterpreter left, IArithmeticInterpreter right) { this.left = left; this.right = right; }
        public void DiscardInterpretation()
        {
            left.DiscardInterpretation();
            right.DiscardInterpretation();
        }
    }

    [Serializable]
    class TerminalInterpreter : IArithmeticInterpreter
    {
        /// <summary>
        /// Selects which value field below is meaningful: variableStr when true, number when false.
        /// </summary>
        private readonly bool isVarString;
        private readonly string variableStr;
        private readonly double number;
        /// <summary>
        /// NonSerialized, so a deserialized tree starts with an empty cache and fills it on its
        /// first Excute.
        /// </summary>
        [NonSerialized] private Measurement measurement;
        internal TerminalInterpreter(string variableStr) { isVarString = true; this.variableStr = variableStr; }
        internal TerminalInterpreter(double number) { isVarString = false; this.number = number; }
        /// <summary>
        /// Fills the cache only while it is null. A variable leaf asks the context to Locate its
        /// name, and a number leaf wraps its value as a PUREFLOAT Measurement set in SI. Later
        /// calls return the same object, even for a different context, until DiscardInterpretation
        /// clears a variable leaf. If Locate returns null, the next call tries again.
        /// </summary>
        public Measurement Excute(IMeasurementInquirer context)
        {
            if (measurement == null)
            {
                if(isVarString)
                    measurement = context.Locate(variableStr);
                else
                {
                    measurement = new Measurement(MeasureEnum.PUREFLOAT);
                    measurement.SetSI(number);
                }
            }
            return measurement;
        }

        /// <summary>
        /// Number leaves keep their cache because their value cannot change; only variable lookups
        /// are dropped.
        /// </summary>
        public void DiscardInterpretation()
        {
            if (isVarString)
                measurement = null;
        }
    }
 
    [Serializable]
    class AddInterpreter : BinaryInterpreter
    {
        internal AddInterpreter(IArithmeticInterpreter left, IArithmeticInterpreter right) : base(left, right) { }
        public override Measurement Excute(IMeasurementInquirer context)
        {
            // Left is evaluated before right, here and in the other binary nodes.
            return left.Excute(context) + right.Excute(context);
        }
    }

    [Serializable]
    class SubInterpreter : BinaryInterpreter
    {
        internal SubInterpreter(IArithmeticInterpreter left, IArithmeticInterpreter right) : base(left, right) { }
        public override Measurement Excute(IMeasurementInquirer context)
        {
            return left.Excute(context) - right.Excute(context);
        }
    }

    [Serializable]
    class MultiInterpreter : BinaryInterpreter
    {
        internal MultiInterpreter(IArithmeticInterpreter left, IArithmeticInterpreter right) : base(left, right) { }
        public override Measurement Excute(IMeasurementInquirer context)
        {
            return left.Excute(context) * right.Excute(context);
        }
    }


    [Serializable]
    class DivInterpreter : BinaryInterpreter
    {
        internal DivInterpreter(IArithmeticInterpreter left, IArithmeticInterpreter right) : base(left, right) { }
        public override Measurement Excute(IMeasurementInquirer context)
        {
            return left.Excute(context) / right.Excute(context);
        }
    }

    [Serializable]
    class FirstInterpreter : UnaryInterpreter
    {
        internal FirstInterpreter(IArithmeticInterpreter para) : base(para) { }
        public override Measurement Excute(IMeasurementInquirer context) 
        {
            // FirstInterpreter and the seven unary nodes after it share this shape: evaluate the
            // one child, then pass its Measurement to the matching Measurement function.
            return Measurement.FIRST(parameter.Excute(context));
        }
    }

    [Serializable]
    class LastInterpreter : UnaryInterpreter
    {
        internal LastInterpreter(IArithmeticInterpreter para) : base(para) { }
        public override Measurement Excute(IMeasurementInquirer context)
        {
            return Measurement.LAST( parameter.Excute(context));
        }
    }

    [Serializable]
    class CumsumInterpreter : UnaryInterpreter
    {
        internal CumsumInterpreter(IArithmeticInterpreter para):base(para){ }
        public override Measurement Excute(IMeasurementInquirer context)
        {
            return Measurement.CUMSUM(parameter.Excute(context));
        }
    }

    [Serializable]
    class DiffInterpreter : UnaryInterpreter
    {
        internal DiffInterpreter(IArithmeticInterpreter para) : base(para) { }
        public override Measurement Excute(IMeasurementInquirer context)
        {
            return Measurement.DIFF(parameter.Excute(context));
        }
    }


    [Serializable]
    class MaxInterpreter : UnaryInterpreter
    {
        internal MaxInterpreter(IArithmeticInterpreter para) : base(para) { }
        public override Measurement Excute(IMeasurementInquirer context)
        {
            return Measurement.MAX(parameter.Excute(context));
        }
    }


    [Serializable]
    class MinInterpreter : UnaryInterpreter
    {
        internal MinInterpreter(IArithmeticInterpreter para) : base(para) { }
        public override Measurement Excute(IMeasurementInquirer context)
        {
            return Measurement.MIN(parameter.Excute(context));
        }
    }

    [Serializable]
    class AverageInterpreter : UnaryInterpreter
    {
        internal AverageInterpreter(IArithmeticInterpreter para) : base(para) { }
        public override Measurement Excute(IMeasurementInquirer context)
        {
            return Measurement.AVERAGE( parameter.Excute(context));
        }
    }

    [Serializable]
    class AbsInterpreter : UnaryInterpreter
    {
        internal AbsInterpreter(IArithmeticInterpreter para) : base(para) { }
        public override Measurement Excute(IMeasurementInquirer context)
        {
            return Measurement.ABS( parameter.Excute(context));
        }
    }

    [Serializable]
    class CatInterpreter : BinaryInterpreter
    {
        internal CatInterpreter(IArithmeticInterpreter left, IArithmeticInterpreter right) : base(left, right) { }
        public override Measurement Excute(IMeasurementInquirer context)
        {
            // The only binary node that calls a static Measurement function instead of an
            // operator; left is passed first, right second.
            return Measurement.CATENATE(left.Excute(context), right.Excute(context)) ;
        }
    }
}
