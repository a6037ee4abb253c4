/*
 * Splits expression text into tokens for the grammar stage. scan copies the string into a
 * character queue and wraps it in a TokenStream. Callers call next repeatedly, and it keeps
 * returning an END token once the queue is empty. The stream looks one character ahead through
 * peek: MEANINGLESS marks that character as consumed, while readNumber and readWord stop on the
 * first character that is not theirs and leave it in peek for the following call. Operator and
 * function kinds travel as boxed CalcOperator and FunctionType values in Token.value, and the
 * interpreter interfaces compute Measurement results against a context that locates variables by
 * their text.
 */
using System;
using System.Globalization;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace BRABEREN.CommandSystem
{
    /// <summary>
    /// Brackets and the separator are DELIMITER tokens but share this enum with the arithmetic
    /// operators, so Token.value of either token type casts to CalcOperator.
    /// </summary>
    internal enum CalcOperator
    {
        /// <summary>左括号</summary>
        LEFT_BRACKET,
        /// <summary>右括号</summary>
        RIGHT_BRACKET,
        /// <summary>乘号</summary>
        MULTI,
        /// <summary>除号</summary>
        DIV,
        /// <summary>加号</summary>
        ADD,
        /// <summary>减号</summary>
        SUB,
        /// <summary>大于号</summary>
        GTR,
        /// <summary>大于等于号</summary>
        GEQ,
        /// <summary>小于号</summary>
        LSS,
        /// <summary>小于等于号</summary>
        LEQ,
        /// <summary>等于号</summary>
        EQU,
        /// <summary>不等于号</summary>
        NEQ,
        /// <summary>逗号</summary>
        SEPARATOR
    }

    internal static class CalcOperatorExtension
    {
        /// <summary>
        /// Maps each operator to its display symbol. Written as op.ToString() this is not reached,
        /// because the instance Enum.ToString() takes precedence over an extension method and
        /// yields the member name such as "ADD"; it runs only as
        /// CalcOperatorExtension.ToString(op).
        /// </summary>
        internal static string ToString(this CalcOperator value)
        {
            string result;
            switch (value)
            {
                case CalcOperator.ADD:
                    result = "+";
                    break;
                case CalcOperator.SUB:
                    result = "-";
                    break;
                case CalcOperator.MULTI:
                    result = "*";
                    break;
                case CalcOperator.DIV:
                    result = "/";
                    break;
                case CalcOperator.LEFT_BRACKET:
                    result = "(";
                    break;
                case CalcOperator.RIGHT_BRACKET:
                    result = ")";
                    break;
                case CalcOperator.SEPARATOR:
                    result = ",";
                    break;
                case CalcOperator.GTR:
                    result = ">";
                    break;
                case CalcOperator.GEQ:
                    result = "≥";
                    break;
                case CalcOperator.LSS:
                    result = "<";
                    break;
                case CalcOperator.LEQ:
                    result = "≤";
                    break;
                case CalcOperator.EQU:
                    result = "=";
                    break;
                case CalcOperator.NEQ:
                    result = "≠";
                    break;
                default:
                    // Only a value outside the declared members, such as a cast integer, gets
                    // here.
                    throw new ArgumentOutOfRangeException(nameof(value));
            }
            return result;
        }
    }

    /// <summary>
    /// StringConvertToFunction yields UNDEFINED for any word that matches no function name, and
    /// readWord then turns that word into a VARIABLE token.
    /// </summary>
    internal enum FunctionType
    { 
            FIRST ,      // 函数名字:                  FIRST
            // 函数目的:                  返回首个值，如：FIRST(6,5,4) = 6
            // 传参形式:                  数值或代数式

            LAST ,    // 函数名字:                  LAST
            // 函数目的:                  返回最后一个值，如：LAST (6,5,4) = 4
            // 传参形式:                  数值或代数式

            CUMSUM ,    // 函数名字:                  CUMSUM
            // 函数目的:                  累加，如：CUMSUM(6,5,4) = 15
            // 传参形式:                  数值或代数式

            DIFF ,       // 函数名字:                  DIFF
            // 函数目的:                  差分，如：DIFF(6,5,4) = 2
            // 传参形式:                  数值或代数式

            MAX ,        // 函数名字:                  max
            // 函数目的:                  求最大值
            // 传参形式:                  数值或代数式

            MIN ,        // 函数名字:                  min
            // 函数目的:                  求最小值
            // 传参形式:                  数值或代数式

            AVERAGE ,    // 函数名字:                  average
            // 函数目的:                  求平均值
            // 传参形式:                  数值或代数式

            ABS ,        // 函数名字:                  ABS
            // 函数目的:                  求绝对值
            // 传参形式:                  数值或代数式

            CATENATE ,   // 函数名字:                  CATENATE
            // 函数目的:                  拼接，如：CATENATE (1, 2, 3, 4) = (1, 2, 3, 4)
            // 传参形式:                  数值或代数式
            UNDEFINED    // 未定义
    }

    internal enum TokenType
    {
        /// <summary>数字型</summary>
        NUMBER,
        /// <summary>未知型</summary>
        VARIABLE,
        /// <summary>函数型</summary>
        FUNCTION,
        /// <summary>运算符</summary>
        OPERATOR,
        /// <summary>分隔符</summary>
        DELIMITER,
        /// <summary>结束型</summary>
        END
    }

    /// <summary>
    /// Pairs a kind with an untyped payload: a double for NUMBER, a string for VARIABLE, a
    /// FunctionType for FUNCTION, a CalcOperator for OPERATOR and DELIMITER, and the terminator
    /// char for END.
    /// </summary>
    internal class Token
    {
        internal TokenType type;
        internal object value;
        internal Token(TokenType _type, object _value)
        {
            this.type = _type;
            this.value = _value;
        }

        public override string ToString()
        {
            // A token with a null value prints as an empty string.
            if (this.value != null)
            {
                return string.Format("<Token Type:{0} \t Content:{1} />", this.type, this.value);
            }
            return string.Empty;
        }
    }

    internal class TokenStream
    {
        internal TokenStream(Queue<char> reader)
        {
            this.reader = reader;
            this.sb = new StringBuilder(512);
        }
        /// <summary>
        /// Returned by read() when the queue is empty; a noncharacter, so no input text holds it.
        /// </summary>
        private static readonly char TERMINATOR = '\uFFFF';
        /// <summary>
        /// Stored in peek to mean the look-ahead character has been used, so next must read a fresh
        /// one; it is also the default char, so the first call to next reads.
        /// </summary>
        private static readonly char MEANINGLESS = '\0';
        private static readonly char[] OPERATOR = "+-*/".ToArray();
        private static readonly char[] DELIMITER = "(),".ToArray();
        private static readonly char[] BLANK = " \n\r\t".ToArray();

        private Queue<char> reader;
        private char peek;
        private StringBuilder sb;

        /// <summary>
        /// Returns the next token. Blanks are consumed one by one by resetting peek and calling
        /// next again; once the queue is empty peek stays TERMINATOR, and every further call
        /// returns END.
        /// </summary>
        internal Token next()
        {
            if (this.peek == MEANINGLESS)
            { 
                this.read(); 
            }
            if (this.peek == TERMINATOR)
            {
                // The END token keeps the terminator char as its value.
                return new Token(TokenType.END, peek);
            }
            else if (BLANK.Contains(this.peek))
            {
                this.peek = MEANINGLESS;
                return this.next();
            }

            Token token = null;
            // A number must start with a digit and a name with a letter, so ".5" is rejected,
            // because "." matches no branch, and any other unmatched character leaves token null
            // and throws.
            if (char.IsDigit(this.peek))
            {
                token = this.readNumber();
            }
            else if (char.IsLetter(this.peek))
            {
                token = this.readWord();
            }
            else if (OPERATOR.Contains(this.peek))
            {
                // Single-character tokens are consumed here by resetting peek; readNumber and
                // readWord instead leave their stopping character in peek.
                token = new Token(TokenType.OPERATOR, this.StringConvertToOperator(this.peek.ToString()));
                this.peek = MEANINGLESS;
            }
            else if (DELIMITER.Contains(this.peek))
            {
                token = new Token(TokenType.DELIMITER, this.StringConvertToOperator(this.peek.ToString()));
                this.peek = MEANINGLESS;
            }
            if (token == null)
            {
                throw new Exception("Unrecognized characters: " + this.peek.ToString());
            }
            return token;
        }

        /// <summary>
        /// Reads a number whose first digit is already in peek. exponentState is 0 before any
        /// exponent, 1 right after "e" or "E" where a sign is accepted, and 2 once exponent digits
        /// follow. In "1.5e-3", "." sets hasPoint, "e" sets state 1, "-" is taken as the exponent
        /// sign and "3" moves to state 2; in "3-4" the "-" arrives in state 0 and ends the number
        /// at 3.
        /// </summary>
        private Token readNumber()
        {
            bool hasPoint = false;
            int exponentState = 0;
            sb.Clear();
            sb.Append(peek);

            while (true)
            {
                this.read();

                if (this.peek == TERMINATOR)
                {
                    break;
                }
                else if (char.IsDigit(this.peek))
                {
                    sb.Append(this.peek);
                    if(exponentState == 1)
                    { 
                        exponentState++; 
                    }
                    continue;
                }
                else if (this.peek == '.')
                {
                    sb.Append(this.peek);
                    if (!hasPoint)
                    {
                        hasPoint = true;
                        continue;
                    }
                    else
                    {
                        // A second "." throws, so "1.2.3" is rejected here.
                        throw new Exception("Unrecognized Number: " + sb.ToString());
                    }
                }
                else if (this.peek == 'e' || this.peek == 'E')
                {
                    sb.Append(this.peek);
                    if (exponentState == 0)
                    {
                        exponentState = 1;
                        continue;
                    }
                    else
                    {
                        // A second exponent marker throws.
                        throw new Exception("Unrecognized Number: " + sb.ToString());
                    }
                }
                else if (exponentState == 1 && (this.peek == '+' || this.peek == '-'))
                {
                    sb.Append(this.peek);
                    continue;
                }
                else
                {
                    // Any other character ends the number and stays in peek for next, so "2x"
                    // gives the number 2 followed by the variable x.
                    break;
                }
            }
            // The invariant culture reads "." as the decimal mark whatever the current culture is.
            return new Token(TokenType.NUMBER, double.Parse(sb.ToString(), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads a name starting from the letter in peek; digits and other characters join it until
        /// an operator, delimiter, blank or the end, so "x1" is one variable. A name matching a
        /// function becomes a FUNCTION token, and any other word becomes a VARIABLE carrying its
        /// text.
        /// </summary>
        private Token readWord()
        {
            sb.Clear();
            sb.Append(this.peek);

            while (true)
            {
                this.read();
                if (this.peek == TERMINATOR
                    || OPERATOR.Contains(this.peek) 
                    || DELIMITER.Contains(this.peek)
                    || BLANK.Contains(this.peek))
                {
                    break;
                }
                else
                { 
                    sb.Append(this.peek); 
                }
            }

            var functionType = StringConvertToFunction(sb.ToString());
            if(functionType != FunctionType.UNDEFINED)
            { 
                    return new Token(TokenType.FUNCTION, functionType); 
            }
            else
            { 
                return new Token(TokenType.VARIABLE, sb.ToString()); 
            } 
        }

        /// <summary>
        /// Moves the next character into peek, or TERMINATOR when the queue is empty.
        /// </summary>
        private void read()
        {
            if (this.reader.Count != 0)
            {
                this.peek = this.reader.Dequeue();
            }
            else
            {
                this.peek = TERMINATOR;
            }
        }

        private FunctionType StringConvertToFunction(string str)
        { 
            // Matching ignores case, so "max" and "Max" both give MAX.
            switch (str.ToUpper())
            {
                case "FIRST":
                    return FunctionType.FIRST;
                case "LAST":
                    return FunctionType.LAST;
                case "CUMSUM":
                    return FunctionType.CUMSUM;
                case "DIFF":
                    return FunctionType.DIFF;
                case "MAX":
                    return FunctionType.MAX;
                case "MIN":
                    return FunctionType.MIN;
                case "AVERAGE":
                    return FunctionType.AVERAGE;
                case "ABS":
                    return FunctionType.ABS;
                case "CATENATE":
                    return FunctionType.CATENATE;
                default:
                    return FunctionType.UNDEFINED;
            }
        }
        /// <summary>
        /// Throws on any string without a case; next only calls it with a character from OPERATOR
        /// or DELIMITER.
        /// </summary>
        private CalcOperator StringConvertToOperator(string str)
        {
            switch (str)
            {
                case "+":
                    return CalcOperator.ADD;
                case "-":
                    return CalcOperator.SUB;
                case "*":
                    return CalcOperator.MULTI;
                case "/":
                    return CalcOperator.DIV;
                case "(":
                    return CalcOperator.LEFT_BRACKET;
                case ")":
                    return CalcOperator.RIGHT_BRACKET;
                case ",":
                    return CalcOperator.SEPARATOR;
                case ">":
                    return CalcOperator.GTR;
                case "≥":
                    return CalcOperator.GEQ;
                case "<":
                    return CalcOperator.LSS;
                case "≤":
                    return CalcOperator.LEQ;
                case "=":
                    return CalcOperator.EQU;
                case "≠":
                    return CalcOperator.NEQ;
                default:
                    throw new Exception("Unrecognized Operator: " + str);
            }
        }
    }

    internal class ExpressionLexicalAnalysis
    {
        /// <summary>
        /// Queues every character of content, which must not be null because the foreach would
        /// throw.
        /// </summary>
        public TokenStream scan(string content)
        {
            Queue<char> reader = new Queue<char>();

            foreach (char item in content)
            {
                reader.Enqueue(item);
            }
            return new TokenStream(reader);
        }
    }

    /// <summary>
    /// Resolves a variable's text to a Measurement while interpreters execute.
    /// </summary>
    public interface IMeasurementInquirer
    {
        #region Methods
        UnitSystem.Measurement Locate(string variableStr);
        #endregion
    }

    /// <summary>
    /// A node of the interpreter tree; Excute computes a Measurement, using the given context to
    /// look up variables.
    /// </summary>
    public interface IArithmeticInterpreter
    {
        UnitSystem.Measurement Excute(IMeasurementInquirer context);
        void DiscardInterpretation();
    }
}
