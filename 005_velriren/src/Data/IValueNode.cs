using System;
namespace VelriRen.Data
{
    /// <summary>
    /// A value node has a simple value (of a defined type),
    /// can be modified (implements IModifyable interface), can be serialized.
    ///
    ///
    /// <pre>
    /// /person/age 19 -meta:object/person/age-0.int; metanode
    /// </pre>
    /// </summary>
    public interface IValueNode : IDataNode, ITypedGetters
    {
        MetaItemNode ValueMeta { get; set; }

        /**
        * May require coercion, i.e. Getting an Integer with short type, which
        * requires casting
        */
        IConvertible Value { get; set; }

        /// <summary>
        /// Unlike the Value setter, SetValue takes intern, which AddNode documents as not marking
        /// modified.
        /// </summary>
        void SetValue(IConvertible value, bool intern = false);

        /// <summary>
        /// Compares against an IConvertible, the same type Value holds.
        /// </summary>
        bool EqualsValue(IConvertible value);
    }
}
