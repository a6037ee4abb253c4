/*
 * Checks the expression interpreter: precedence, left grouping, unary minus, culture-independent
 * number reading, built-in functions over arrays, reuse of resolved variables until
 * DiscardInterpretation, and rejection of unknown characters. Run interprets a command, executes
 * it against an optional inquirer and returns the SI values.
 */
using System;
using System.Globalization;
using BRABEREN.CommandSystem;
using BRABEREN.UnitSystem;
using Xunit;

namespace BRABEREN.Tests
{
    public class ExpressionTests
    {
        private static double[] Run(string command, IMeasurementInquirer context = null)
        {
            // The context may be null when the command names no variables.
            Expression.Interpreter(command).Excute(context).GetSI(out double[] v);
            return v;
        }

        /// <summary>
        /// 8-2-1 gives 5 and 8/2/2 gives 2, so operators of equal precedence group from the left; a
        /// minus right after an operator is a sign, as in 2*-3 and 1--2.
        /// </summary>
        [Theory]
        [InlineData("1+2*3", 7)]
        [InlineData("8-2-1", 5)]
        [InlineData("8/2/2", 2)]
        [InlineData("2*3-4/2", 4)]
        [InlineData("(1+2)*3", 9)]
        [InlineData("2*(7-(1+2))", 8)]
        [InlineData("-3+5", 2)]
        [InlineData("2*(-3)", -6)]
        [InlineData("2*-3", -6)]
        [InlineData("2/-4*2", -1)]
        [InlineData("1--2", 3)]
        [InlineData(" 1.5e1 + 2 ", 17)]
        public void OperatorsFollowPrecedenceAndBrackets(string command, double expected)
        {
            Assert.Equal(new[] { expected }, Run(command));
        }

        [Fact]
        public void NumbersReadTheSameUnderACommaDecimalCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // The German culture uses a comma as decimal separator, yet "1.5" must still read
                // as 1.5; the finally block restores the culture even if the assertion fails.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(new[] { 1.5 }, Run("1.5"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FunctionsApplyToTheirArguments()
        {
            var context = new Named().Add("a", MeasureEnum.PRESSURE, 5, -7, 4).Add("b", MeasureEnum.PRESSURE, 1);
            Assert.Equal(new double[] { 5 }, Run("FIRST(a)", context));
            Assert.Equal(new double[] { 4 }, Run("LAST(a)", context));
            Assert.Equal(new double[] { 8 }, Run("last(a)*2", context));
            // CUMSUM of 5, -7, 4 gives 5, -2, 2, and DIFF gives 0 followed by the changes -12 and
            // 11; function names are matched regardless of case.
            Assert.Equal(new double[] { 5, -2, 2 }, Run("CUMSUM(a)", context));
            Assert.Equal(new double[] { 0, -12, 11 }, Run("DIFF(a)", context));
            Assert.Equal(new double[] { 5 }, Run("MAX(a)", context));
            Assert.Equal(new double[] { -7 }, Run("Min(a)", context));
            Assert.Equal(new double[] { 7 }, Run("ABS(MIN(a))", context));
            // The mean of 5, -7 and 4 is 2/3, and times 3 that gives 2.
            Assert.Equal(new double[] { 2 }, Run("AVERAGE(a)*3", context));
            Assert.Equal(new double[] { 5, -7, 4, 1 }, Run("CATENATE(a, b)", context));
            Assert.Equal(new double[] { 1, 5, -7, 4 }, Run("CATENATE(b, a)", context));
            // b holds one value, so 2*b applies to every element of a.
            Assert.Equal(new double[] { 3, -9, 2 }, Run("a - 2*b", context));
        }

        [Fact]
        public void VariablesAreResolvedThroughTheInquirerUntilDiscarded()
        {
            var first = new Named().Add("rate", MeasureEnum.PUREFLOAT, 2);
            var second = new Named().Add("rate", MeasureEnum.PUREFLOAT, 10);
            var interpreter = Expression.Interpreter("rate*3");
            // The first execution resolves rate to 2 and keeps it, so the second context's 10 is
            // ignored until DiscardInterpretation forces a new lookup.
            Assert.Equal(6, interpreter.Excute(first).GetSI());
            Assert.Equal(6, interpreter.Excute(second).GetSI());
            interpreter.DiscardInterpretation();
            Assert.Equal(30, interpreter.Excute(second).GetSI());
        }

        [Fact]
        public void UnknownCharactersAreRejected()
        {
            // Errors surface when the command is interpreted, not when it runs; the message lists
            // the characters that were not recognized.
            var err = Assert.Throws<Exception>(() => Expression.Interpreter("2^3"));
            Assert.Equal("Unrecognized characters: ^", err.Message);
            Assert.Throws<Exception>(() => Expression.Interpreter("1.2.3"));
        }
    }
}
