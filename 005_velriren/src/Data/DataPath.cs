/*
 * Parses a slash-separated path string, with optional bracketed predicates, and walks it over a
 * tree of group nodes one level at a time. The constructor derives flags from the raw text: any
 * '/' or '[' marks it as a path, and a leading '/' or ':' marks it as rooted, with ':' also
 * marking it as instance-rooted. GetNodes resets a cursor, climbs to the starting ancestor, then
 * calls GetNextLevel repeatedly. Each GetNextLevel call reads the next name and predicate at the
 * cursor, parses the predicate into an ExprNode filter and gathers the matching children. The
 * cursor fields (index, rev, predicate) are mutable state shared by these methods, so two walks
 * over one instance interfere with each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelriRen.Data
{

    public class DataPath : IDataPath
    {
        /// <summary>
        /// Immutable source text; equality and hashing depend on this alone.
        /// </summary>
        private readonly string path;
        /// <summary>
        /// Predicate text captured while a name is scanned; it is consumed once by GetPredicate.
        /// </summary>
        private string predicate;
        /// <summary>
        /// Cursor position in path. It moves forward after ResetFront and backward after ResetBack.
        /// </summary>
        private int index;
        /// <summary>
        /// True after ResetBack, which makes GetNextName read segments from the end.
        /// </summary>
        private bool rev;

        public PathFlags Flags { get; private set; }

        public DataPath(string pth)
        {
            // A null path becomes the empty string, so later Length and indexing checks never see
            // null. An empty path gets no flags, and GetNodes on it returns only the starting
            // node.
            path = pth == null ? "" : pth;
            if (path.Length > 0)
            {
                if (path.Contains("/") || path.Contains("["))
                {
                    Flags |= PathFlags.IsPath;
                }
                if (path[0] == '/' || path[0] == ':')
                {
                    Flags |= PathFlags.Root;
                    Flags |= PathFlags.IsPath; // Must be regardless
                    // Starts the cursor after the root character; ResetFront sets the same value
                    // again before every walk.
                    index = 1;
                    if (path[0] == ':')
                    {
                        Flags |= PathFlags.Instance;
                    }
                }
            }
        }

        public override string ToString()
        {
            return path;
        }

        public IList<IDataNode> GetNodes(IGroupNode node)
        {
            ResetFront();
            if ((Flags & PathFlags.Root) != 0)
            {
                // For a '/' root the climb stops at the first ancestor whose meta has instance
                // cardinality. A ':' root skips that test and climbs to the topmost node with no
                // parent.
                bool topMeta = (Flags & PathFlags.Instance) == 0;
                while (node.Parent != null)
                {
                    if (topMeta && node.Meta != null && node.Meta.Cardinality == MetaNode.CARD_INSTANCE)
                    {
                        break;
                    }
                    node = node.Parent;
                }
            }
            IList<IDataNode> nodes = new List<IDataNode> { node };
            // Stops early once a level matches nothing, so a dead end returns an empty list rather
            // than continuing with later segments.
            while (nodes.Count > 0 && MoreLeft())
            {
                nodes = GetNextLevel(nodes);
            }
            return nodes;
        }

        public void ResetFront()
        {
            rev = false;
            index = (Flags & PathFlags.Root) == 0 ? 0 : 1; // Skip the root character
            predicate = null;
        }

        public void ResetBack()
        {
            rev = true;
            // Reverse mode starts at the last character, and GetEndName then reads names
            // backwards.
            index = path.Length - 1;
            predicate = null;
        }

        public bool MoreLeft()
        {
            return path.Length > index;
        }

        // Last, but the string is char by char from last to first.
        private string GetEndName()
        {
            int first = index;
            int len = 0;
            bool stop = true;
            // For rooted paths the backward walk never reads the root character.
            int min = (Flags & PathFlags.Root) == 0 ? 0 : 1; // Skip the root character
            while (index >= min & stop)
            {
                if (path[index] == '/')
                {
                    stop = false;
                }
                else if (path[index] == ']')
                {
                    int ind = path.LastIndexOf("[", index);
                    if (ind < 0)
                    {
                        // With no matching '[' the predicate runs from just after the root
                        // character, or from the start of the string.
                        ind = min;
                    }
                    predicate = path.Substring(ind + 1, index - ind - 1);
                    index = ind;
                }
                else
                {
                    first = index;
                    ++len;
                }
                --index;
            }
            if (len > 0)
            {
                return path.Substring(first, len);
            }
            else
            {
                return "";
            }
        }

        // first to last
        private string GetFrontName()
        {
            int first = index;
            int len = 0;
            bool stop = true;
            while (index < path.Length & stop)
            {
                if (path[index] == '/')
                {
                    stop = false;
                }
                else if (path[index] == '[')
                {
                    int ind = path.IndexOf("]", index);
                    if (ind < 0)
                    {
                        // A '[' with no closing ']' takes the rest of the string as the predicate.
                        ind = path.Length;
                    }
                    predicate = path.Substring(index + 1, ind - index - 1);
                    index = ind;
                }
                else
                {
                    ++len;
                }
                ++index;
            }
            if (len > 0)
            {
                return path.Substring(first, len);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Clears any leftover predicate first, so a predicate from an earlier segment never
        /// attaches to this one.
        /// </summary>
        public string GetNextName()
        {
            predicate = null;
            if (rev)
            {
                return GetEndName();
            }
            else
            {
                return GetFrontName();
            }
        }

        /// <summary>
        /// Read-once: the second call returns null until another name is scanned.
        /// </summary>
        public string GetPredicate()
        {
            string p = predicate;
            predicate = null;
            return p;
        }

        /// <summary>
        /// Advances the cursor by one segment. The name must be read before GetPredicate, because
        /// scanning the name is what fills the predicate. The filter is parsed again on every call.
        /// </summary>
        public IList<IDataNode> GetNextLevel(IList<IDataNode> nodes)
        {
            IList<IDataNode> nextLevel = new List<IDataNode>();
            string name = GetNextName();
            string pred = GetPredicate();
            ExprNode filter = null;
            if (pred != null)
            {
                ExprParser parser = new ExprParser();
                filter = parser.Parse(pred, null, null);
            }
            foreach (var n in nodes)
            {
                n.GetChildNodes(nextLevel, name, filter);
            }
            return nextLevel;
        }

        public IDataPath ClonePath()
        {
            // Copies the cursor state as well, so the clone continues from the same position. The
            // constructor recomputes Flags from the text.
            return new DataPath(path) { predicate = predicate, index = index, rev = rev };
        }

        /// <summary>
        /// Examples: "/a/b" and "/a/b/" both give "/a", "/a" gives "/", "a/b" gives "a", and "a"
        /// gives null. A trailing slash is skipped so that it does not count as a level.
        /// </summary>
        public IDataPath GetParentPath()
        {
            int last = path.LastIndexOf('/');
            if (last > 0 && last == path.Length - 1)
            {
                last = path.LastIndexOf('/', last - 1);
            }
            if (last > -1)
            {
                return new DataPath(path.Substring(0, last > 0 ? last : 1));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Example: "/a" with "b" and "x&gt;1" gives "/a/b[x&gt;1]". The predicate text is appended
        /// unchanged.
        /// </summary>
        public IDataPath GetChildPath(string childName, string childPred = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(path);
            if (!path.EndsWith("/"))
            {
                sb.Append('/');
            }
            sb.Append(childName);
            if (childPred != null)
            {
                sb.Append('[');
                sb.Append(childPred);
                sb.Append(']');
            }
            return new DataPath(sb.ToString());
        }

        /// <summary>
        /// A rooted second path replaces this one entirely. Otherwise the two are joined with a
        /// single slash, e.g. "a" and "b/c" give "a/b/c".
        /// </summary>
        public IDataPath CombinePath(IDataPath addPath)
        {
            if ((addPath.Flags & PathFlags.Root) != 0)
            {
                return addPath.ClonePath(); // Root in second becomes new path
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(path);
            if (!path.EndsWith("/"))
            {
                sb.Append('/');
            }
            sb.Append(addPath.ToString());
            return new DataPath(sb.ToString());
        }

        public string GetRemainingString()
        {
            return path.Substring(index);
        }

        // Direct string comparisons, nothing fancy
        public override int GetHashCode()
        {
            int prime = 31;
            int result = 1;
            result = prime * result + ((path == null) ? 0 : path.GetHashCode());
            return result;
        }

        public override bool Equals(Object obj)
        {
            if (this == obj)
            {
                return true;
            }         
            if (obj == null)
            {
                return false;
            }
            if (!(obj is DataPath))
            {
                return false;
            }
            DataPath other = (DataPath)obj;
            if (path == null)
            {
                if (other.path != null)
                {
                    return false;
                }
            }
            else if (!path.Equals(other.path))
            {
                return false;
            }
            return true;
        }
    }
}
