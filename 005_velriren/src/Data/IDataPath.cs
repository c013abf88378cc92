/*
 * Declares path access to an IDataNode tree. A path is read name by name, with optional
 * predicates, and resolved one level at a time through GetNextLevel; it can be cloned, reset, cut
 * to its parent, extended or combined.
 */
using System;
using System.Collections.Generic;

namespace VelriRen.Data
{
    /// <summary>
    /// Implements an interface for accessing a IDataNode tree using a path
    /// </summary>
    public interface IDataPath
    {
        PathFlags Flags { get; }

        IList<IDataNode> GetNodes(IGroupNode node);

        void ResetFront();

        void ResetBack();

        bool MoreLeft();

        string GetNextName();

        string GetPredicate();

        IList<IDataNode> GetNextLevel(IList<IDataNode> nodes);

        IDataPath ClonePath();

        IDataPath GetParentPath();

        IDataPath GetChildPath(string childName, string childPred = null);

        IDataPath CombinePath(IDataPath addPath);

        String GetRemainingString();
    }
}
