/*
 * Group node of a metadata tree that holds named children in insertion order. Children are looked
 * up by exact, case-sensitive name, and FindNode walks a path through nested groups one name at a
 * time.
 */
using System.Collections.Generic;

namespace VelriRen.Data
{
	public class MetaGroupNode : MetaNode, IEnumerable<MetaNode>
	{
		internal List<MetaNode> childNodes;
		public readonly bool AllowUnknown;

		public MetaGroupNode(string name, int cardinality = 1, List<MetaNode> clist = null)
			: base(name, cardinality, false)
		{
			// A passed list is kept by reference, not copied, so later changes to it show up here.
			childNodes = (clist != null) ? clist : new List<MetaNode>();
			AllowUnknown = true;
		}

		public MetaGroupNode(string name, int cardinality, bool readOnly, bool allowUnknown = true, List<MetaNode> clist = null)
			: base(name, cardinality, readOnly)
		{
			childNodes = (clist != null) ? clist : new List<MetaNode>();
			AllowUnknown = allowUnknown;
		}

		public IEnumerator<MetaNode> GetEnumerator()
		{
			return childNodes.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return childNodes.GetEnumerator();
		}

		public MetaGroupNode PutNode(MetaNode node)
		{
			// A child with the same name is replaced in place and keeps its position; otherwise
			// the node is appended.
			for (int i = 0; i < childNodes.Count; i++)
			{
				if (childNodes[i].Name.Equals(node.Name))
				{
					childNodes[i] = node;
					return this; 
				}
			}

			childNodes.Add(node);
			return this;
		}

		public MetaNode GetNode(int index)
		{
			if (index >= 0 && index < childNodes.Count)
				return childNodes[index];
			return null; 
		}

		public MetaNode GetNode(string nodeName)
		{
			foreach (MetaNode node in childNodes)
				if (node.Name.Equals(nodeName))
					return node;
			return null;
		}

		public MetaNode FindNode(IDataPath path)
		{
			MetaNode node = null;

			MetaGroupNode current = this;

			// The walk stops once a name is missing or resolves to a non-group node, since only
			// groups can be descended.
			while (path.MoreLeft() && current != null)
			{
				 node = current.GetNode(path.GetNextName());
				 
				if (node is MetaGroupNode)
					current = (MetaGroupNode) node;
				else
					current = null;
			}

			// Names still left mean the path ran past a leaf or a missing node: names a then b,
			// where a is an item node, give null. An empty path also gives null.
			return path.MoreLeft() ? null : node;
		}

		//Remove a child node. Use with care... 
		public MetaNode RemoveNode(string nodeName)
		{
			for (int i = 0; i < childNodes.Count; i++)
			{
				if (childNodes[i].Name.Equals(nodeName))
				{
					MetaNode node = childNodes[i];
					childNodes.RemoveAt(i);
					return node; 
				}
			}

			return null; 
		}

		public int ChildCount()
		{
			return childNodes.Count; 
		}
	}
}
