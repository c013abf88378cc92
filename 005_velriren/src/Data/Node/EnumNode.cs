/*
 * Lets a property node read and write an enum-typed property as an int. The getter turns the
 * stored enum into Int32, and the setter turns an int back into the property's enum type before
 * the base PropertyNode stores it.
 */
using System;
using System.Reflection;

namespace VelriRen.Data.Node
{
    /// <summary>
    /// Property node of an enum typed property, exposing the enum as its int value.
    /// </summary>
    public class EnumNode : PropertyNode
    {
        public EnumNode(PropertyInfo pi, object obj, MetaItemNode meta = null) : base(pi, obj, meta)
        {
        }

        public override IConvertible Value
        {
            get
            {
                object result = propInfo.GetValue(classObject);
                return result == null ? null : Convert.ToInt32(result);
            }
            set { SetValue(value); }
        }

        public override void SetValue(IConvertible value, bool intern = false)
        {
            // Enum.ToObject also accepts an int that matches no named member, for example 7 for an
            // enum whose members are 0 to 2, and stores it as is.
            base.SetValue((IConvertible)Enum.ToObject(propInfo.PropertyType, value.ToInt32(null)), intern);
        }

        public override int GetInt() => (int)Value;

        public override int GetInt(int defaultVal) => (int)Value;
    }
}
