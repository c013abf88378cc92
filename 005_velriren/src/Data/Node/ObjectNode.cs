/*
 * Exposes an object's public properties as child value nodes of a group. CreateNodes uses
 * reflection to add a PropertyNode or EnumNode for each readable property of primitive, enum,
 * string or DateTime type. It can also add item meta for properties the group meta lacks. The
 * count of these property nodes is recorded, so ValueChanged touches only them and Clear removes
 * only nodes appended after them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using VelriRen.Log;

namespace VelriRen.Data.Node
{
    public class ObjectNode : DataGroupNode
    {
        private readonly object classObject;
        /// <summary>
        /// Children below this index are property nodes; any at or above it were added later.
        /// </summary>
        private int propNodes;

        /// <summary>
        /// Without a name, the object's type name is used; no meta is given, so none is created.
        /// </summary>
        public ObjectNode(object obj, string name = null) : base(name == null ? obj.GetType().Name : name)
        {
            this.classObject = obj;
            this.CreateNodes(false);
        }

        public ObjectNode(object obj, MetaGroupNode meta, bool createMeta = false, List<IDataNode> nodes = null) : base(meta)
        {
            this.classObject = obj;
            // Property nodes are built first so propNodes counts only them, before the extra nodes
            // are appended.
            this.CreateNodes(createMeta);
            if (nodes != null)
            {
                foreach (IDataNode nd in nodes)
                {
                    childNodes.Add(nd);
                }
            }
        }

        /// <summary>
        /// If something we don't know about has changed a nodes value,
        /// use this method to set the nodes modified flag so that persistence
        /// will store the changes.
        /// </summary>
        public void ValueChanged(string name = null)
        {
            // A null name marks every property node modified; a name marks only the matching one.
            for (int i = 0; i < propNodes; i++)
            {
                if (name == null || name == childNodes[i].Name)
                {
                    childNodes[i].IsModified = true;
                }
            }
        }

        private void CreateNodes(bool makeMeta)
        {
            PropertyInfo[] props = classObject.GetType().GetProperties();
            MetaItemNode itemMeta;
            foreach (PropertyInfo prop in props)
            {
                bool makeNode = false;
                // Properties of other types, such as nested objects or collections, get no node.
                if (prop.PropertyType.IsEnum)
                {
                    makeNode = true;
                }
                if (prop.PropertyType.IsPrimitive)
                {
                    makeNode = true;
                }
                else if (prop.PropertyType.Equals(typeof(string)))
                {
                    makeNode = true;
                }
                else if (prop.PropertyType.Equals(typeof(DateTime)))
                {
                    makeNode = true;
                }
                if (!prop.CanRead)
                {
                    makeNode = false;
                }
                if (makeNode)
                {
                    itemMeta = null;
                    if (meta != null)
                    {
                        // The cast assumes the meta entry for a property is an item entry.
                        itemMeta = (MetaItemNode)meta.GetNode(prop.Name);
                    }
                    if (itemMeta == null && makeMeta)
                    {
                        MetaDataType dataType;
                        // Properties without a setter become read-only; enums are always read-only
                        // and typed as integers.
                        bool read_only = prop.CanWrite ? false : true;
                        if (prop.PropertyType.IsEnum)
                        {
                            read_only = true;
                            dataType = MetaType.INTEGER;
                        }
                        else
                        {
                            // The type is taken from the property's current value at construction
                            // time.
                            dataType = MetaType.FindDataType((System.IConvertible)prop.GetValue(classObject));
                        }
                        itemMeta = new MetaItemNode(prop.Name, dataType,
                            0, 0, read_only,
                            null);
                        // The created entry is stored in the group meta, so later ObjectNodes
                        // sharing that meta find it.
                        meta.PutNode(itemMeta);
                    }
                    if (prop.PropertyType.IsEnum)
                    {
                        childNodes.Add(new EnumNode(prop, classObject, itemMeta));
                    }
                    else
                    {
                        childNodes.Add(new PropertyNode(prop, classObject, itemMeta));
                    }
                }
            }
            propNodes = childNodes.Count;
        }

        public override void Clear()
        {
            if (childNodes.Count > propNodes)
            {
                // Walks down from the end so each RemoveAt leaves the remaining indexes unchanged;
                // property nodes are never removed.
                for (int i = childNodes.Count - 1; i >= propNodes; i--)
                {
                    RemoveAt(i);
                }
            }
        }
    }
}
