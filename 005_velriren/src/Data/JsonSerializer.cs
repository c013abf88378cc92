/*
 * Converts a data node tree to JSON text and back. The setters store options in fields. Serialize
 * walks the group recursively through WriteGroup, WriteNode and WriteValue, while DeSerialize
 * reads the whole reader into a string and hands it to a nested Parser, which copies the options
 * when it is built, so setters must be called before DeSerialize. The Parser descends recursively
 * through objects, arrays and primitives, builds DataGroupNode and DataValueNode children, applies
 * the optional meta as it goes and collects problems in a ParseResult. Syntax errors end the run
 * as a FormatException caught in Parse; meta violations are either collected or thrown, according
 * to the flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using VelriRen.Data.Node;
using VelriRen.Log;

namespace VelriRen.Data
{
    /// <summary>
    /// Reads and writes a data node tree as JSON.
    /// The serialized group is the top JSON object (its own name is not written, on reading
    /// the root group gets the name of the meta, or ""); a child group is an object, a value
    /// node a primitive, and children sharing a name (or one whose meta allows several) an array.
    /// </summary>
    public class JsonSerializer : IDataSerializer
    {
        /// <summary>
        /// Module name put on every error LogEvent created here.
        /// </summary>
        private const string MODULE = "JsonSerializer";
        /// <summary>
        /// Number, date and boolean text all goes through the invariant culture, so output and
        /// parsing do not depend on the thread culture.
        /// </summary>
        private static readonly CultureInfo INV = CultureInfo.InvariantCulture;

        private MetaFlags metaFlags;
        private bool includeMeta;
        /// <summary>
        /// Null means compact output.
        /// </summary>
        private string indent;
        private string rootName = "";

        /// <summary>
        /// How DeSerialize applies its meta: MissingCreate adds missing required nodes and nodes with
        /// defaults, MissingError reports missing required nodes, UnknownAllowedSkip drops unknown nodes
        /// where the meta allows them, UnknownErrorSkip reports and drops unknown nodes where it does not
        /// (without it such a node fails the parse), InvalidException throws on invalid nodes and values
        /// instead of reporting them. Other flags are ignored.
        /// </summary>
        public void SetMetaOptions(MetaFlags flags)
        {
            metaFlags = flags;
        }

        /// <summary>
        /// The name of the root group DeSerialize returns when it has no meta.
        /// </summary>
        public void SetRootName(string name)
        {
            rootName = name;
        }

        /// <summary>
        /// Keep the meta data on the nodes returned by DeSerialize (otherwise it is only used while reading).
        /// </summary>
        public void SetIncludeMeta(bool include)
        {
            includeMeta = include;
        }

        /// <summary>
        /// Pretty print with count indent characters per level; count 0 gives compact output.
        /// </summary>
        public void SetOutputFormat(char indentChar, int count)
        {
            // A negative count also gives compact output; (' ', 2) writes two spaces per nesting
            // level.
            indent = count > 0 ? new string(indentChar, count) : null;
        }

        public void Serialize(IGroupNode node, TextWriter tw)
        {
            WriteGroup(node, tw, 0);
            // Flushed so the text reaches the writer's target; the writer is not closed here.
            tw.Flush();
        }

        public ParseResult DeSerialize(TextReader tr, MetaGroupNode meta = null)
        {
            // The whole input is read into memory first, because the Parser works on a string by
            // position.
            return new Parser(this, tr.ReadToEnd()).Parse(meta);
        }

        private void WriteGroup(IGroupNode group, TextWriter tw, int level)
        {
            tw.Write('{');
            // Children sharing a name are written together at the place of the first one: children
            // a, b, a give {"a":[a1,a2],"b":b1}. The done set skips later children of a written
            // name, and done.Count > 1 after Add means a member was already written, so commas go
            // only between members.
            HashSet<string> done = new HashSet<string>();
            for (int i = 0; i < group.ChildCount; i++)
            {
                IDataNode child = group.Get(i);
                if (!done.Add(child.Name))
                    continue;
                if (done.Count > 1)
                    tw.Write(',');
                NewLine(tw, level + 1);
                WriteString(tw, child.Name);
                tw.Write(indent == null ? ":" : ": ");
                // A lone child is written bare unless its meta allows several; then it is still
                // written as a one-element array.
                if (group.GetChildCount(child.Name) == 1 && (child.Meta == null || !child.Meta.IsMultiple()))
                {
                    WriteNode(child, tw, level + 1);
                    continue;
                }
                tw.Write('[');
                bool first = true;
                // Starting at i is enough, because an earlier child with this name would already
                // have put it in done.
                for (int j = i; j < group.ChildCount; j++)
                {
                    IDataNode item = group.Get(j);
                    if (item.Name != child.Name)
                        continue;
                    if (!first)
                        tw.Write(',');
                    first = false;
                    NewLine(tw, level + 2);
                    WriteNode(item, tw, level + 2);
                }
                NewLine(tw, level + 1);
                tw.Write(']');
            }
            // An empty group stays "{}" with no line breaks.
            if (done.Count > 0)
                NewLine(tw, level);
            tw.Write('}');
        }

        private void WriteNode(IDataNode node, TextWriter tw, int level)
        {
            IGroupNode group = node.GetGroupNode();
            if (group != null)
                WriteGroup(group, tw, level);
            else
                WriteValue(node.GetValueNode()?.Value, tw);
        }

        private void NewLine(TextWriter tw, int level)
        {
            if (indent == null)
                return;
            // Always '\n', whatever the platform line ending.
            tw.Write('\n');
            for (int i = 0; i < level; i++)
                tw.Write(indent);
        }

        private static void WriteValue(IConvertible v, TextWriter tw)
        {
            switch (v == null ? TypeCode.Empty : v.GetTypeCode())
            {
                case TypeCode.Empty:
                case TypeCode.DBNull:
                    tw.Write("null");
                    break;
                case TypeCode.Boolean:
                    tw.Write(v.ToBoolean(INV) ? "true" : "false");
                    break;
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    // Signed integers are widened to long and unsigned ones to ulong, so every
                    // width is written as plain digits.
                    tw.Write(v.ToInt64(INV).ToString(INV));
                    break;
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    tw.Write(v.ToUInt64(INV).ToString(INV));
                    break;
                case TypeCode.Single:
                    float f = v.ToSingle(INV);
                    // JSON has no NaN or infinity literal, so non-finite floats become null.
                    tw.Write(float.IsFinite(f) ? FloatText(f.ToString(INV)) : "null");
                    break;
                case TypeCode.Double:
                    double d = v.ToDouble(INV);
                    tw.Write(double.IsFinite(d) ? FloatText(d.ToString(INV)) : "null");
                    break;
                case TypeCode.Decimal:
                    // Decimals skip FloatText: 2m is written as 2 and reads back as a long.
                    tw.Write(v.ToDecimal(INV).ToString(INV));
                    break;
                case TypeCode.DateTime:
                    // Written in the round-trip "o" format, which ToMetaType parses back with
                    // RoundtripKind for a DateTime node.
                    WriteString(tw, v.ToDateTime(INV).ToString("o", INV));
                    break;
                default:
                    // Char, String and any other type code become their invariant text in quotes.
                    WriteString(tw, v.ToString(INV));
                    break;
            }
        }

        // Keep a decimal point so the number reads back as a double.
        private static string FloatText(string s)
        {
            // E.g. 3.0 prints as "3" and becomes "3.0", while "0.5" and "1E+20" are kept;
            // otherwise ParseNumber would read 3 back as a long.
            return s.IndexOfAny(new char[] { '.', 'E', 'e' }) < 0 ? s + ".0" : s;
        }

        private static void WriteString(TextWriter tw, string s)
        {
            tw.Write('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': tw.Write("\\\""); break;
                    case '\\': tw.Write("\\\\"); break;
                    case '\n': tw.Write("\\n"); break;
                    case '\r': tw.Write("\\r"); break;
                    case '\t': tw.Write("\\t"); break;
                    case '\b': tw.Write("\\b"); break;
                    case '\f': tw.Write("\\f"); break;
                    default:
                        if (c < ' ')
                            tw.Write("\\u" + ((int)c).ToString("x4", INV));
                        else
                            tw.Write(c);
                        break;
                }
            }
            tw.Write('"');
        }

        /// <summary>
        /// One DeSerialize run: the text, the read position and the result collecting errors.
        /// </summary>
        private class Parser
        {
            /// <summary>
            /// Copies of the serializer settings, taken once in the constructor, so changing them
            /// on the serializer does not affect a run already built.
            /// </summary>
            private readonly MetaFlags flags;
            private readonly bool includeMeta;
            private readonly string rootName;
            private readonly string text;
            private int pos;
            /// <summary>
            /// Set when an unknown node is rejected without UnknownErrorSkip. Parsing goes on to
            /// gather more errors, but Parse then returns no Data.
            /// </summary>
            private bool failed;
            private readonly ParseResult result = new ParseResult();

            public Parser(JsonSerializer ser, string text)
            {
                flags = ser.metaFlags;
                includeMeta = ser.includeMeta;
                rootName = ser.rootName;
                this.text = text;
            }

            public ParseResult Parse(MetaGroupNode meta)
            {
                DataGroupNode root = meta != null ? new DataGroupNode(meta) : new DataGroupNode(rootName);
                try
                {
                    SkipWhite();
                    // Only an object is accepted at the top; an array or a bare value is a syntax
                    // error.
                    if (!Skip('{'))
                        throw SyntaxError("Expected a JSON object");
                    ParseObject(root, meta);
                    SkipWhite();
                    if (pos < text.Length)
                        throw SyntaxError("Unexpected text after the JSON object");
                }
                catch (FormatException e)
                {
                    // Only syntax errors are caught, leaving the result with the error and no
                    // Data. A DataRestrictionException from Invalid passes through to the caller.
                    result.Errors.Add(Error(e.Message));
                    return result;
                }
                if (!failed)
                {
                    // The meta is detached only now because the child checks and CheckMissing use
                    // it throughout the run.
                    if (meta != null && !includeMeta)
                        root.SetMeta(null);
                    root.ClearModified();
                    result.Data = root;
                }
                return result;
            }

            // Members of an object, after its '{'.
            private void ParseObject(IGroupNode group, MetaGroupNode meta)
            {
                // Each array element is parsed as one more member with the same name, so "a":[1,2]
                // adds two children named a, mirroring WriteGroup, and an empty array adds none.
                // CheckMissing runs after the closing brace, for an empty object too.
                SkipWhite();
                if (!Skip('}'))
                {
                    while (true)
                    {
                        SkipWhite();
                        if (Peek() != '"')
                            throw SyntaxError("Expected a member name");
                        string name = ParseString();
                        SkipWhite();
                        if (!Skip(':'))
                            throw SyntaxError("Expected ':'");
                        SkipWhite();
                        if (Skip('['))
                        {
                            SkipWhite();
                            if (!Skip(']'))
                            {
                                while (true)
                                {
                                    SkipWhite();
                                    // An array element may be an object or a primitive, but not
                                    // another array.
                                    if (Peek() == '[')
                                        throw SyntaxError("Nested arrays are not supported");
                                    ParseMember(group, meta, name);
                                    SkipWhite();
                                    // A trailing comma, as in [1,], fails in ParsePrimitive on the
                                    // ']'.
                                    if (Skip(']'))
                                        break;
                                    if (!Skip(','))
                                        throw SyntaxError("Expected ',' or ']'");
                                }
                            }
                        }
                        else
                            ParseMember(group, meta, name);
                        SkipWhite();
                        if (Skip('}'))
                            break;
                        if (!Skip(','))
                            throw SyntaxError("Expected ',' or '}'");
                    }
                }
                if (meta != null)
                    CheckMissing(group, meta);
            }

            // One value of member name, added to group unless the meta rejects it.
            private void ParseMember(IGroupNode group, MetaGroupNode groupMeta, string name)
            {
                // With no group meta every member is kept. With meta, an unknown name is kept only
                // when the meta allows unknowns and UnknownAllowedSkip is clear.
                MetaNode meta = groupMeta?.GetNode(name);
                bool keep = true;
                if (groupMeta != null && meta == null)
                {
                    if (groupMeta.AllowUnknown)
                        keep = (flags & MetaFlags.UnknownAllowedSkip) == 0;
                    else
                    {
                        keep = false;
                        if ((flags & MetaFlags.UnknownErrorSkip) != 0)
                            result.Errors.Add(Error("Unknown node " + name));
                        else
                        {
                            // An unknown node here fails the whole parse: failed stops Parse from
                            // returning Data, and Invalid either reports it or throws.
                            failed = true;
                            Invalid("Unknown node " + name);
                        }
                    }
                }
                else if (meta != null && !meta.IsMultiple() && group.GetChildCount(name) > 0)
                {
                    // A second value for a node whose meta is not multiple is dropped and
                    // reported; for "a":[1,2] with a single a, the 1 stays.
                    keep = false;
                    Invalid("Only one node " + name + " allowed");
                }
                // The value is parsed even when it will be dropped, to move past it in the text.
                IDataNode node = ParseValue(name, meta);
                if (node != null && keep)
                    group.Add(node);
            }

            private IDataNode ParseValue(string name, MetaNode meta)
            {
                if (Skip('{'))
                {
                    MetaGroupNode groupMeta = meta as MetaGroupNode;
                    // An object where the meta expects a value is still parsed, without meta, to
                    // move past it, then discarded by returning null.
                    if (meta != null && groupMeta == null)
                        Invalid("Node " + name + " must be a value, not an object");
                    DataGroupNode group = groupMeta != null ? new DataGroupNode(groupMeta) : new DataGroupNode(name);
                    ParseObject(group, groupMeta);
                    return (meta != null && groupMeta == null) ? null : group;
                }
                IConvertible value = ParsePrimitive();
                if (meta is MetaGroupNode)
                {
                    // Under group meta a null is dropped quietly, while any other primitive is
                    // reported.
                    if (value != null)
                        Invalid("Node " + name + " must be an object");
                    return null;
                }
                MetaItemNode itemMeta = (MetaItemNode)meta;
                if (itemMeta == null)
                    return new DataValueNode(name, value);
                // The value is converted to the meta's type; one that does not fit is reported and
                // stored as null.
                return new DataValueNode(itemMeta, ToMetaType(value, itemMeta));
            }

            private IConvertible ToMetaType(IConvertible value, MetaItemNode meta)
            {
                // Null values and untyped meta pass through unchanged.
                if (value == null || !meta.IsTyped())
                    return value;
                TypeCode code = meta.DataType.Code;
                IConvertible conv = null;
                try
                {
                    // E.g. for a String node, 5 becomes "5" and true becomes "true" rather than
                    // bool's "True". For an Int32 node, the long 5 becomes 5, while 3000000000
                    // overflows.
                    if (value.GetTypeCode() == code)
                        conv = value;
                    else if (code == TypeCode.String)
                        conv = value is bool b ? (b ? "true" : "false") : value.ToString(INV);
                    else if (code == TypeCode.DateTime && value is string s)
                        conv = DateTime.Parse(s, INV, DateTimeStyles.RoundtripKind);
                    else if (code == TypeCode.Boolean)
                        conv = meta.DataType.Convert(value);
                    else
                        conv = (IConvertible)Convert.ChangeType(value, code, INV);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                }
                // Format, cast and overflow failures leave conv null and are reported here; other
                // exceptions propagate.
                if (conv == null)
                    Invalid("Value '" + value + "' does not fit the type of " + meta.Name);
                return conv;
            }

            // Missing nodes of a group read with meta: create them (like CreateNodes) or report them.
            private void CheckMissing(IGroupNode group, MetaGroupNode meta)
            {
                // A node counts as missing only when no child has its name. With MissingCreate,
                // defaults come first: all of them for a multiple node, only the first otherwise.
                // A required node without defaults is then created empty, as a value node holding
                // null or as a group built by CreateNodes. MissingCreate handles every required
                // node, so MissingError reports only when MissingCreate is not set. Non-required
                // nodes without defaults stay absent.
                foreach (MetaNode m in meta)
                {
                    if (group.GetChildCount(m.Name) > 0)
                        continue;
                    if ((flags & MetaFlags.MissingCreate) != 0)
                    {
                        MetaItemNode item = m as MetaItemNode;
                        if (item != null && item.DefaultValues != null)
                        {
                            int count = item.IsMultiple() ? item.DefaultValues.Length : 1;
                            for (int i = 0; i < count; i++)
                                group.Add(new DataValueNode(item, item.DefaultValues[i]));
                            continue;
                        }
                        if (m.IsRequired())
                        {
                            if (item != null)
                                group.Add(new DataValueNode(item, null));
                            else
                            {
                                CreateNodes create = new CreateNodes((MetaGroupNode)m);
                                create.Execute();
                                group.Add(create.Target);
                            }
                            continue;
                        }
                    }
                    if (m.IsRequired() && (flags & MetaFlags.MissingError) != 0)
                        result.Errors.Add(Error("Missing node " + m.Name));
                }
            }

            private IConvertible ParsePrimitive()
            {
                char c = Peek();
                if (c == '"')
                    return ParseString();
                // A leading '-' or digit commits to a number. Other text must be exactly true,
                // false or null, compared ordinally.
                if (c == '-' || (c >= '0' && c <= '9'))
                    return ParseNumber();
                if (Match("true"))
                    return true;
                if (Match("false"))
                    return false;
                if (Match("null"))
                    return null;
                // Peek returns '\0' at the end, so the message is chosen by pos instead.
                throw SyntaxError(pos < text.Length ? "Unexpected character '" + c + "'" : "Unexpected end of input");
            }

            private IConvertible ParseNumber()
            {
                int start = pos;
                // Takes any run of sign, digit, dot and exponent characters and lets the parses
                // decide. "12" gives long 12, "1e3" and "1.5" give double, and an integer beyond
                // the long range falls through to double.
                while (pos < text.Length && "+-0123456789.eE".IndexOf(text[pos]) >= 0)
                    pos++;
                string s = text.Substring(start, pos - start);
                if (s.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && long.TryParse(s, NumberStyles.AllowLeadingSign, INV, out long l))
                    return l;
                if (double.TryParse(s, NumberStyles.Float, INV, out double d))
                    return d;
                // For input such as "1-2", which fails both parses, pos goes back to the start so
                // the error points at the number.
                pos = start;
                throw SyntaxError("Invalid number '" + s + "'");
            }

            // A string literal, from its opening quote.
            private string ParseString()
            {
                StringBuilder sb = new StringBuilder();
                // Skips the opening quote; the loop ends at the first unescaped quote.
                pos++;
                while (true)
                {
                    if (pos >= text.Length)
                        throw SyntaxError("Unterminated string");
                    char c = text[pos++];
                    if (c == '"')
                        return sb.ToString();
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    char e = Peek();
                    // The two strings are parallel: the index of the escape letter picks the
                    // decoded character, so 'n' at index 5 gives a newline.
                    int k = "\"\\/bfnrt".IndexOf(e);
                    if (k >= 0)
                    {
                        sb.Append("\"\\/\b\f\n\r\t"[k]);
                        pos++;
                    }
                    else if (e == 'u' && pos + 5 <= text.Length
                        && int.TryParse(text.Substring(pos + 1, 4), NumberStyles.AllowHexSpecifier, INV, out int u))
                    {
                        sb.Append((char)u);
                        pos += 5;
                    }
                    else
                        throw SyntaxError(pos < text.Length ? "Invalid escape" : "Unterminated string");
                }
            }

            private bool Match(string word)
            {
                if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0)
                    return false;
                pos += word.Length;
                return true;
            }

            private char Peek()
            {
                return pos < text.Length ? text[pos] : '\0';
            }

            private bool Skip(char c)
            {
                if (Peek() != c)
                    return false;
                pos++;
                return true;
            }

            private void SkipWhite()
            {
                // A byte order mark is skipped like whitespace, wherever whitespace may appear.
                while (pos < text.Length && (char.IsWhiteSpace(text[pos]) || text[pos] == '\uFEFF'))
                    pos++;
            }

            private void Invalid(string message)
            {
                // With InvalidException the run stops with a DataRestrictionException carrying the
                // position; otherwise the error is collected and parsing goes on.
                if ((flags & MetaFlags.InvalidException) != 0)
                    throw new DataRestrictionException(message + At());
                result.Errors.Add(Error(message));
            }

            private FormatException SyntaxError(string message)
            {
                // Returned rather than thrown so callers write throw SyntaxError(...). The
                // position is added when Parse turns the exception into a LogEvent through Error.
                return new FormatException("JSON syntax error: " + message);
            }

            private LogEvent Error(string message)
            {
                return new LogEvent(DateTime.UtcNow.Ticks, MODULE, Logger.ERROR, true, "json", message + At(), null, pos, null);
            }

            private string At()
            {
                int line = 1;
                int col = 1;
                for (int i = 0; i < pos && i < text.Length; i++)
                {
                    if (text[i] == '\n')
                    {
                        line++;
                        col = 1;
                    }
                    else
                        col++;
                }
                return " at line " + line + ", column " + col;
            }
        }
    }
}
