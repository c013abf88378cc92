/*
 * Turns an expression string into an operator tree by recursive descent. Parse resets the per-call
 * state (text, pos, context, ParsedPaths) and calls ParseLevel(0), which recurses through the
 * levels table one precedence level at a time down to ParseUnary and ParseOperand. Each level
 * loops so that operators of equal precedence group left to right. MakeOperator picks the node
 * class and checks operand types as each operator is built. Names become ExprDataRef nodes, typed
 * through the optional model context and collected in ParsedPaths, and bracket predicates are
 * checked by a separate parser instance so the outer state is left alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VelriRen.Data
{
    // Parses an expression string into an ExprNode tree. Operators, loosest first:
    // | ^ & (boolean), = != < > <= >= (comparison), + -, * / % and unary !.
    // Operands: numbers (invariant culture), 'text' or "text", true, false, (...) and
    // data paths (Device/level, /root/item[2], :form/q1/value, item[id='x']/name).
    // As in XPath, '-' and '.' inside a name belong to the name: "a - b" subtracts.
    public class ExprParser
    {
        // Loosest binding first, longer operators before their prefixes
        private static readonly string[][] levels =
        {
            new[] { "|" },
            new[] { "^" },
            new[] { "&" },
            new[] { "!=", "<=", ">=", "=", "<", ">" },
            new[] { "+", "-" },
            new[] { "*", "/", "%" }
        };

        /// <summary>
        /// Cursor state of the current Parse. One instance handles one parse at a time, and each
        /// Parse call overwrites these.
        /// </summary>
        private string text;
        private int pos;
        /// <summary>
        /// Set by each Parse call; null leaves every data reference untyped (NOTYPE).
        /// </summary>
        private IModelHandle context;

        // The data paths referenced by the last Parse (not those inside predicates)
        public IList<IDataPath> ParsedPaths { get; private set; } = new List<IDataPath>();

        public ExprParser()
        {
        }

        // ctx, when given, may type the data references from their meta. The third
        // argument is not used (callers pass null).
        public ExprNode Parse(string expr, IModelHandle ctx = null, object unused = null)
        {
            // Only null is rejected here; an empty string reaches ParseOperand and fails with
            // "Operand expected" at 0.
            if (expr == null)
            {
                throw new ExprParserException("No expression", 0);
            }
            text = expr;
            pos = 0;
            context = ctx;
            // A new list for each call, so paths from an earlier Parse are not mixed in, and a
            // list the caller kept from before is not changed.
            ParsedPaths = new List<IDataPath>();
            ExprNode node = ParseLevel(0);
            SkipSpace();
            // Anything left after the top level, such as the ')' in "a)" or the second operand in
            // "a b", is reported at its position.
            if (pos < text.Length)
            {
                throw new ExprParserException("Unexpected '" + text[pos] + "'", pos);
            }
            return node;
        }

        /// <summary>
        /// Parses an operand of the next level, then keeps folding operator and next operand into
        /// left, so "1 - 2 - 3" builds ((1 - 2) - 3). At levels.Length it bottoms out in
        /// ParseUnary.
        /// </summary>
        private ExprNode ParseLevel(int level)
        {
            if (level == levels.Length)
            {
                return ParseUnary();
            }
            ExprNode left = ParseLevel(level + 1);
            string op;
            while ((op = MatchOperator(levels[level])) != null)
            {
                // Start of the operator, used as the position of errors raised while building its
                // node.
                int at = pos - op.Length;
                ExprNode right = ParseLevel(level + 1);
                left = MakeOperator(op, left, right, at);
            }
            return left;
        }

        /// <summary>
        /// Skips whitespace, then consumes and returns the first operator of the row found at pos,
        /// or returns null with pos left after the whitespace.
        /// </summary>
        private string MatchOperator(string[] ops)
        {
            SkipSpace();
            foreach (string op in ops)
            {
                if (string.CompareOrdinal(text, pos, op, 0, op.Length) == 0)
                {
                    pos += op.Length;
                    return op;
                }
            }
            return null;
        }

        private ExprNode MakeOperator(string op, ExprNode left, ExprNode right, int at)
        {
            ExprNode node;
            // The first character decides the family: '|', '^' and '&' build boolean nodes,
            // arithmetic signs build numeric ones, and the comparisons fall to the switch.
            char c = op[0];
            if (c == '|' || c == '^' || c == '&')
            {
                node = new BoolBinary(c, left);
            }
            else if (c == '+' || c == '-' || c == '*' || c == '/' || c == '%')
            {
                node = new NumBinary(c, left);
            }
            else
            {
                BooleanOp bop;
                switch (op)
                {
                    case "=": bop = BooleanOp.Equals; break;
                    case "!=": bop = BooleanOp.NotEquals; break;
                    case "<": bop = BooleanOp.Less; break;
                    case ">": bop = BooleanOp.Greater; break;
                    case "<=": bop = BooleanOp.LessEq; break;
                    // Only ">=" reaches the default, because the comparison row holds exactly
                    // these six operators.
                    default: bop = BooleanOp.GreaterEq; break;
                }
                // Order needs numbers; (in)equality is numeric when a side is known to be
                bool numeric = (bop != BooleanOp.Equals && bop != BooleanOp.NotEquals)
                    || left.DataType.IsNumeric() || right.DataType.IsNumeric();
                // E.g. "level = 3" compares as numbers because the literal 3 is INTEGER, while
                // "name = 'x'" with an untyped name uses ObjBoolean.
                node = numeric ? new NumBoolean(bop, left) : (ExprNode)new ObjBoolean(bop, left);
            }
            // The left operand went in through the constructor; the right one is added only after
            // both have been type checked against the node's OperandType.
            IOperatorNode opNode = (IOperatorNode)node;
            CheckOperand(opNode, left, op, at);
            CheckOperand(opNode, right, op, at);
            opNode.AddInput(right);
            if (!node.IsComplete())
            {
                throw new ExprParserException("Incomplete operator " + op, at);
            }
            return node;
        }

        // Untyped operands (data references) are checked when evaluated
        private static void CheckOperand(IOperatorNode opNode, ExprNode arg, string op, int at)
        {
            MetaDataType want = opNode.OperandType;
            MetaDataType have = arg.DataType;
            // Passes when either side is untyped, when the types are equal, or when both are
            // numeric, so an INTEGER operand is accepted where a DOUBLE is wanted.
            if (want == MetaType.NOTYPE || have == MetaType.NOTYPE || want == have
                || (want.IsNumeric() && have.IsNumeric()))
            {
                return;
            }
            throw new ExprParserException("Operand of wrong type for " + op, at);
        }

        private ExprNode ParseUnary()
        {
            SkipSpace();
            // '!' is only read at operand position, so a "!=" after an operand is matched by
            // MatchOperator instead. The recursion accepts "!!a", and because unary sits below
            // every binary level, "!a & b" is (!a) & b.
            if (pos < text.Length && text[pos] == '!')
            {
                int at = pos++;
                BoolNot not = new BoolNot();
                ExprNode arg = ParseUnary();
                CheckOperand(not, arg, "!", at);
                not.AddInput(arg);
                return not;
            }
            return ParseOperand();
        }

        private ExprNode ParseOperand()
        {
            SkipSpace();
            if (pos >= text.Length)
            {
                throw new ExprParserException("Operand expected", pos);
            }
            int start = pos;
            char c = text[pos];
            // A parenthesised group restarts at the loosest level, so "(a | b) & c" overrides
            // precedence.
            if (c == '(')
            {
                ++pos;
                ExprNode node = ParseLevel(0);
                SkipSpace();
                if (pos >= text.Length || text[pos] != ')')
                {
                    throw new ExprParserException("Missing ')'", pos);
                }
                ++pos;
                return node;
            }
            if (c == '\'' || c == '"')
            {
                // There are no escapes: the text runs to the next quote of the same kind, so a
                // single-quoted string may hold double quotes and the reverse.
                int end = text.IndexOf(c, start + 1);
                if (end < 0)
                {
                    throw new ExprParserException("Unterminated string", start);
                }
                pos = end + 1;
                return new ExprLiteral(MetaType.STRING, text.Substring(start + 1, end - start - 1));
            }
            // A '-' starts a number only at operand position and right before a digit. "-3" is a
            // literal, "a - 3" was already taken as subtraction by MatchOperator, and "- 3" is
            // rejected as an unexpected '-'.
            if (char.IsDigit(c) || (c == '-' && pos + 1 < text.Length && char.IsDigit(text[pos + 1])))
            {
                return ParseNumber();
            }
            // ':' is accepted only as the first character of a path. After that, only '/', name
            // characters and predicates continue it.
            if (char.IsLetter(c) || c == '_' || c == '/' || c == ':')
            {
                return ParsePath();
            }
            throw new ExprParserException("Unexpected '" + c + "'", pos);
        }

        private ExprNode ParseNumber()
        {
            // The first character (digit or '-') is taken unconditionally, then digits and dots,
            // so "1.2.3" is consumed whole and fails both parses below.
            int start = pos++;
            while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
            {
                ++pos;
            }
            // A letter or '_' right after the digits, as in "12abc", is an error rather than a
            // number followed by a name.
            if (pos < text.Length && (char.IsLetter(text[pos]) || text[pos] == '_'))
            {
                throw new ExprParserException("Invalid number", start);
            }
            string s = text.Substring(start, pos - start);
            NumberStyles style = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;
            long l;
            double d;
            // Integers are tried first with no decimal point allowed. "42" gives INTEGER,
            // "3000000000" gives LONG, and "1.5" fails here and becomes DOUBLE, as do digits
            // beyond the long range.
            if (long.TryParse(s, style & ~NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out l))
            {
                if (l >= int.MinValue && l <= int.MaxValue)
                {
                    return new ExprLiteral(MetaType.INTEGER, (int)l);
                }
                return new ExprLiteral(MetaType.LONG, l);
            }
            if (double.TryParse(s, style, CultureInfo.InvariantCulture, out d))
            {
                return new ExprLiteral(MetaType.DOUBLE, d);
            }
            throw new ExprParserException("Invalid number", start);
        }

        private ExprNode ParsePath()
        {
            // The first character was checked by ParseOperand. Whitespace or an operator character
            // ends the path, so "a/b[1]/c = 2" yields the path "a/b[1]/c".
            int start = pos++;
            while (pos < text.Length)
            {
                char c = text[pos];
                if (c == '[')
                {
                    SkipPredicate();
                }
                else if (c == '/' || IsNameChar(c))
                {
                    ++pos;
                }
                else
                {
                    break;
                }
            }
            string p = text.Substring(start, pos - start);
            // Only the whole word makes a boolean; "true/x" or "trueValue" remain paths.
            if (p == "true" || p == "false")
            {
                return new ExprLiteral(MetaType.BOOLEAN, p == "true");
            }
            DataPath path = new DataPath(p);
            // A repeated reference is listed once, as far as Contains finds an equal DataPath.
            if (!ParsedPaths.Contains(path))
            {
                ParsedPaths.Add(path);
            }
            return new ExprDataRef(FindType(p), path);
        }

        // Skips [...] (nested and quoted brackets too); the predicate is parsed here
        // only to report its errors now, DataPath parses it again when it is followed.
        private void SkipPredicate()
        {
            // pos is on '[' on entry and the do-while counts it. The loop ends just past the
            // matching ']'. Brackets inside quotes are not counted, so in "[id=']']" the quoted
            // ']' leaves depth at 1.
            int start = pos;
            int depth = 0;
            char quote = '\0';
            do
            {
                if (pos >= text.Length)
                {
                    throw new ExprParserException("Missing ']'", start);
                }
                char c = text[pos++];
                if (quote != '\0')
                {
                    quote = c == quote ? '\0' : quote;
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '[')
                {
                    ++depth;
                }
                else if (c == ']')
                {
                    --depth;
                }
            }
            while (depth > 0);
            try
            {
                // The text between the brackets goes to a fresh parser with no context. An empty
                // "[]" gives "" and fails with "Operand expected".
                new ExprParser().Parse(text.Substring(start + 1, pos - start - 2));
            }
            catch (ExprParserException e)
            {
                // The inner position is shifted by start + 1 so it points into the outer
                // expression: for "a[]" the error lands at 2.
                throw new ExprParserException("In predicate: " + e.Message, start + 1 + e.GetStringPos());
            }
        }

        // The meta type of the referenced value when the context knows it, else none
        private MetaDataType FindType(string path)
        {
            if (context != null)
            {
                try
                {
                    // GetMeta may throw. Only a MetaItemNode carries a type here, so group meta
                    // and lookup failures both leave the reference untyped.
                    MetaItemNode meta = context.GetMeta(path) as MetaItemNode;
                    if (meta != null)
                    {
                        return meta.DataType;
                    }
                }
                catch (Exception)
                {
                    // No node or meta to be found: left untyped
                }
            }
            return MetaType.NOTYPE;
        }

        private static bool IsNameChar(char c)
        {
            // Digits, '-' and '.' continue a name but cannot start one, since ParseOperand sends
            // digits and a '-' before a digit to ParseNumber.
            return char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.';
        }

        private void SkipSpace()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                ++pos;
            }
        }
    }
}
