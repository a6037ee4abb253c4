/*
 * Turns a command string into an interpreter tree. The lexer scans the string into tokens, every
 * token before the END marker is collected, and the grammar analyser builds the tree from that
 * list.
 */
using System.Collections.Generic;

namespace BRABEREN.CommandSystem
{
    public static class Expression
    {
        public static IArithmeticInterpreter Interpreter(string command)
        {
            List<Token> tokens = new List<Token>();

            ExpressionLexicalAnalysis la = new ExpressionLexicalAnalysis();
            TokenStream stream = la.scan(command);
            Token token = stream.next();
            while ((token.type != TokenType.END))
            {
                tokens.Add(token);
                token = stream.next();
            }
            ExpressionGrammarAnalysis stx = new ExpressionGrammarAnalysis(tokens);
            return stx.GetCommand();
        }
    }
}
