/*
 * Turns a token list into one interpreter tree by operator precedence, using two stacks. The
 * constructor first rewrites the tokens so that each unary minus becomes a subtraction from zero.
 * It then feeds each token to interpret, which pushes operands onto expressionStack and pushes
 * operators, brackets, separators and functions onto operatorStack. consolidation pops one entry
 * from operatorStack and replaces the operands that entry needs on expressionStack with one
 * combined interpreter. After the constructor drains operatorStack, GetCommand pops the finished
 * tree, so it is meant to be called once after construction.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;

#endregion Using Directives

namespace BRABEREN.CommandSystem
{
    internal class ExpressionGrammarAnalysis
    {
        #region Constructors

        /// <summary>
        /// All parsing happens here; the finished tree is left on expressionStack for GetCommand.
        /// </summary>
        internal ExpressionGrammarAnalysis(List<Token> expressions)
        {
            // Null or empty input returns before the stacks are created, so both fields stay null
            // and there is nothing for GetCommand to pop.
            if (expressions == null || expressions.Count == 0)
            {
                return;
            }

            // 128 is only the starting capacity; Stack grows past it as needed.
            expressionStack = new Stack<IArithmeticInterpreter>(128);
            operatorStack = new Stack<Token>(128);

            #region 词法部分错误处理

            bool TheLastTokenWasOperator = true;  // 假装表达式中光标前的所有被过滤掉的Token都是运算符
            List<Token> amendedExpressions = new List<Token>();
            // Bracket depths at which a bracket opened before a minus after an operator is closed.
            Stack<int> pendingClosures = new Stack<int>();
            // Counts bracket nesting of the input tokens only; brackets inserted by the rewrite
            // are tracked through pendingClosures and never change it.
            int depth = 0;
            foreach (var token in expressions)
            {
                // 若认为前次Token是运算符，并且当前Token是负号（一元运算符），
                // 则在该负号前补充一个功能为0的项
                if (TheLastTokenWasOperator && token.type == TokenType.OPERATOR && (CalcOperator)token.value == CalcOperator.SUB)
                {
                    // After an operator the negated operand is bracketed, so "2/-4*2" is read as
                    // "2/(0-4)*2".
                    if (amendedExpressions.Count != 0 && amendedExpressions.Last().type == TokenType.OPERATOR)
                    {
                        amendedExpressions.Add(new Token(TokenType.DELIMITER, CalcOperator.LEFT_BRACKET));
                        // Records the depth at which the negated operand must end. For "2*-(3+4)"
                        // depth 0 is pushed, and the ")" that brings depth back to 0 closes it,
                        // giving "2*(0-(3+4))".
                        pendingClosures.Push(depth);
                    }
                    // The zero turns the unary minus into a binary subtraction; a leading "-3"
                    // becomes "0-3" without a bracket because no operator comes before it.
                    amendedExpressions.Add(new Token(TokenType.NUMBER, 0.0));
                }

                amendedExpressions.Add(token);

                // An operand that ends at the depth of a pending bracket closes that bracket.
                if (token.type == TokenType.DELIMITER && (CalcOperator)token.value == CalcOperator.LEFT_BRACKET) depth++;
                bool closing = token.type == TokenType.DELIMITER && (CalcOperator)token.value == CalcOperator.RIGHT_BRACKET;
                if (closing) depth--;
                // The loop closes every bracket waiting at this depth, not just one: "2*--3"
                // pushes depth 0 twice and the 3 closes both, giving "2*(0-(0-3))".
                if (closing || token.type == TokenType.NUMBER || token.type == TokenType.VARIABLE)
                    while (pendingClosures.Count != 0 && pendingClosures.Peek() == depth)
                    {
                        pendingClosures.Pop();
                        amendedExpressions.Add(new Token(TokenType.DELIMITER, CalcOperator.RIGHT_BRACKET));
                    }

                // 判断刚刚添加进列表的token是否为需要判断的TokenType类型，并使用论断更新TheLastTokenWasOperator
                if (token.type == TokenType.DELIMITER)
                {
                    // A minus after "(" or "," gets the zero but no extra bracket, because the
                    // last amended token is then a delimiter rather than an operator; a right
                    // bracket ends an operand, so a minus after it stays binary.
                    if ((CalcOperator)token.value == CalcOperator.LEFT_BRACKET || (CalcOperator)token.value == CalcOperator.SEPARATOR)
                    { 
                        // 在左括号或分隔符之后的负号被认为是一元运算符，需要添加0
                        TheLastTokenWasOperator = true;
                    }
                    else
                    { 
                        TheLastTokenWasOperator = false;
                    }
                }
                else
                { 
                    // After an operator a minus is unary, so "2*-3" gets a zero inserted.
                    TheLastTokenWasOperator = token.type == TokenType.OPERATOR;
                }
            }

            // 检验单一项的正确性
            if (expressions.First().type == TokenType.OPERATOR && (CalcOperator)expressions.First().value==CalcOperator.SUB)
            {
                expressions.Insert(0, new Token(TokenType.NUMBER, 0.0));
            }

            #endregion 词法部分错误处理

            // Each amended token goes through interpret in order, then every entry still waiting
            // is consolidated; an unclosed "(" left here is popped by consolidation and ignored
            // because it is neither a function nor an operator.
            foreach (var token in amendedExpressions)
            {
                this.interpret(token);
            }
            while (operatorStack.Count != 0)
            {
                this.consolidation();
            }
        }

        /// <summary>
        /// Handles one token. Operands become leaf interpreters at once; an operator waits on
        /// operatorStack until a newcomer of equal or lower precedence, a closing bracket, a
        /// separator or the end of input forces it to be combined.
        /// </summary>
        private void interpret(Token exp)
        {
            switch (exp.type)
            {
                case TokenType.NUMBER:
                    {
                        IArithmeticInterpreter number = new TerminalInterpreter((double)exp.value);
                        expressionStack.Push(number);
                        break;
                    }
                case TokenType.VARIABLE:
                    {
                        IArithmeticInterpreter variable = new TerminalInterpreter((string)exp.value);
                        expressionStack.Push(variable);
                        break;
                    }
                case TokenType.OPERATOR:
                    {
                        // 当运算符堆栈的首个元素运算符是任意的时候，进行栈顶运算符级联，在栈顶的留守值为二元运算符
                        if ((CalcOperator)exp.value == CalcOperator.ADD || (CalcOperator)exp.value == CalcOperator.SUB)
                        {
                            // + and - have the lowest precedence, so every operator down to the
                            // nearest bracket, separator or function is combined first, keeping
                            // left-to-right order: "2-3+4" builds Sub(2,3) before the + is pushed,
                            // and ends as Add(Sub(2,3),4).
                            while (operatorStack.Count != 0 && operatorStack.Peek().type == TokenType.OPERATOR)
                            {
                                this.consolidation();
                            } 
                        }
                        else
                        { 
                            // 级联并留下二元运算符位于栈顶
                            while (operatorStack.Count != 0)
                            {
                                var OperatorOnTop = operatorStack.Peek();
                                
                                // * and / only combine a waiting * or /; a waiting + or - stays
                                // put, so "2+3*4" ends as Add(2, Multi(3,4)).
                                if (OperatorOnTop.type == TokenType.OPERATOR && 
                                    ((CalcOperator)OperatorOnTop.value == CalcOperator.DIV || (CalcOperator)OperatorOnTop.value == CalcOperator.MULTI))
                                {
                                    this.consolidation();
                                }
                                else 
                                { 
                                    break; 
                                }
                            }
                        }

                        this.operatorStack.Push(exp);
                        break;
                    }
                case TokenType.DELIMITER:
                    {
                        switch ((CalcOperator)exp.value)
                        {
                            case CalcOperator.LEFT_BRACKET:
                                {
                                    this.operatorStack.Push(exp);
                                    break;
                                }
                            case CalcOperator.RIGHT_BRACKET:
                                {
                                    // Combines everything back to the nearest "(" or ","; an
                                    // unmatched ")" empties the stack, and Peek then throws
                                    // InvalidOperationException.
                                    while (operatorStack.Peek().type != TokenType.DELIMITER)
                                    {
                                        this.consolidation();
                                    }

                                    // The separators only marked argument boundaries; they are
                                    // discarded, so the arguments already built stay as separate
                                    // entries on expressionStack.
                                    while ((CalcOperator)operatorStack.Peek().value == CalcOperator.SEPARATOR)
                                    {
                                        // 说明是函数
                                        operatorStack.Pop();
                                    }

                                    // Pops the matching "("; if a function waits below it, the
                                    // brackets held that function's arguments and the function is
                                    // applied now, so "ABS(x)" gives AbsInterpreter(x).
                                    this.operatorStack.Pop();
                                    if (this.operatorStack.Count != 0 &&
                                        this.operatorStack.Peek().type == TokenType.FUNCTION)
                                    {
                                        // 说明括号内的部分是函数的一部分
                                        this.consolidation();
                                    }
                                    break;
                                }
                            case CalcOperator.SEPARATOR:
                                {
                                    // Finishes the current argument back to its bracket or the
                                    // previous separator, then leaves the separator as a boundary
                                    // marker that the closing bracket removes.
                                    while (operatorStack.Peek().type != TokenType.DELIMITER)
                                    {
                                        this.consolidation();
                                    }

                                    this.operatorStack.Push(exp);
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                        break;
                    }
                case TokenType.FUNCTION:
                    {
                        // A function waits on operatorStack until its bracket closes; the "("
                        // pushed after it stops operators inside the brackets from consolidating
                        // it early.
                        this.operatorStack.Push(exp);
                        break;
                    }
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Pops the top of expressionStack, which after construction is the finished tree; a second
        /// call returns the next entry, or throws InvalidOperationException on an empty stack.
        /// </summary>
        internal IArithmeticInterpreter GetCommand()
        {
            return this.expressionStack.Pop();
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Pops one entry from operatorStack and builds its interpreter from entries popped off
        /// expressionStack; entries that are neither functions nor operators, such as brackets, are
        /// popped and dropped.
        /// </summary>
        internal void consolidation()
        {
            Token exp = this.operatorStack.Pop();
            switch (exp.type)
            {
                case TokenType.FUNCTION:
                    {
                        // Functions other than CATENATE take one operand; UNDEFINED falls to default
                        // and is dropped without changing expressionStack.
                        switch ((FunctionType)exp.value)
                        {
                            case FunctionType.FIRST:
                                {
                                    var expression = this.expressionStack.Pop();
                                    this.expressionStack.Push(new FirstInterpreter(expression));
                                    break;
                                }
                            case FunctionType.LAST:
                                {
                                    var expression = this.expressionStack.Pop();
                                    this.expressionStack.Push(new LastInterpreter(expression));
                                    break;
                                }
                            case FunctionType.CUMSUM:
                                {
                                    var expression = this.expressionStack.Pop();
                                    this.expressionStack.Push(new CumsumInterpreter(expression));
                                    break;
                                }
                            case FunctionType.DIFF:
                                {
                                    var expression = this.expressionStack.Pop();                                   
                                    this.expressionStack.Push(new DiffInterpreter(expression));
                                    break;
                                }
                            case FunctionType.MAX:
                                {
                                    var expression = this.expressionStack.Pop();
                                    this.expressionStack.Push(new MaxInterpreter(expression));
                                    break;
                                }
                            case FunctionType.MIN:
                                {
                                    var expression = this.expressionStack.Pop();
                                    this.expressionStack.Push(new MinInterpreter(expression));
                                    break;
                                }
                            case FunctionType.AVERAGE:
                                {
                                    var expression = this.expressionStack.Pop();
                                    this.expressionStack.Push(new AverageInterpreter(expression));
                                    break;
                                }
                            case FunctionType.ABS:
                                {
                                    var expression = this.expressionStack.Pop();
                                    this.expressionStack.Push(new AbsInterpreter(expression));
                                    break;
                                }
                            // Pops two entries; the top one is the later argument, so
                            // CATENATE(a,b) builds CatInterpreter(a, b) in written order.
                            case FunctionType.CATENATE:
                                {
                                    var expression2 = this.expressionStack.Pop();
                                    var expression1 = this.expressionStack.Pop();
                                    this.expressionStack.Push(new CatInterpreter(expression1, expression2));
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                        break;
                    }
                case TokenType.OPERATOR:
                    {
                        // The right operand is on top because it was pushed later: for "8/2",
                        // second is 2 and first is 8, giving DivInterpreter(8, 2).
                        IArithmeticInterpreter second = this.expressionStack.Pop();
                        IArithmeticInterpreter first = this.expressionStack.Pop();

                        switch ((CalcOperator)exp.value)
                        {
                            case CalcOperator.ADD:
                                {
                                    this.expressionStack.Push(new AddInterpreter(first, second));
                                    break;
                                }
                            case CalcOperator.SUB:
                                {
                                    this.expressionStack.Push(new SubInterpreter(first, second));
                                    break;
                                }
                            case CalcOperator.MULTI:
                                {
                                    this.expressionStack.Push(new MultiInterpreter(first, second));

                                    break;
                                }
                            case CalcOperator.DIV:
                                {
                                    this.expressionStack.Push(new DivInterpreter(first, second));
                                    break;
                                }
                            default:
                                break;
                        }
                        break;
                    }
            }
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Built subtrees waiting to become operands of a later operator or function.
        /// </summary>
        private Stack<IArithmeticInterpreter> expressionStack;
        /// <summary>
        /// Pending operators, left brackets, separators and function tokens, in the order they
        /// still have to be combined.
        /// </summary>
        private Stack<Token> operatorStack;

        #endregion Fields
    }
}
