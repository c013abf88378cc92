/*
 * Presents one property of an object as a value node. Value reads and SetValue writes the property
 * through reflection, so the node holds no copy of the value. Meta is fixed at construction and
 * its setters ignore assignments. The modified flag is raised by every successful write and
 * restored if the write fails. The typed getters return a value only when the property's declared
 * type matches exactly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace VelriRen.Data.Node
{
    public class PropertyNode : IValueNode, ITypedGetters
    {
        protected object classObject;
        protected PropertyInfo propInfo;
        protected MetaItemNode meta;

        public string Name
        {
            get { return propInfo.Name; }
        }

        public MetaNode Meta
        {
            get { return meta; }
            // Assignments are ignored; meta can only be given through the constructor.
            set { }
        }
        public bool IsModified { get; set; }

        public bool IsValid
        {
            get
            {
                // A property without meta is always valid.
                if (meta == null) return true;
                return (meta.IsValid(Value));
            }
        }
        public MetaItemNode ValueMeta
        {
            get { return meta; }
            set { }
        }
        public virtual IConvertible Value
        {
            get
            {
                object result = propInfo.GetValue(classObject);
                if (result == null) return null;
                // The cast throws if the property type does not implement IConvertible.
                return (IConvertible)result;
            }
            set
            {
                SetValue(value);
            }
        }

        public PropertyNode(PropertyInfo pi, object obj, MetaItemNode meta = null)
        {
            this.propInfo = pi;
            this.classObject = obj;
            this.meta = meta;
        }

        public override string ToString()
        {
            return Name + "=" + Value?.ToString();
        }

        public bool UpdateModified()
        {
            return IsModified;
        }

        public void ClearModified()
        {
            IsModified = false;
        }

        public void Clear()
        {
            // Without meta or defaults, clearing leaves the property as it is.
            if (meta == null || meta.DefaultValues == null)
            {
                return;
            }
            // Only a single default is applied, and it is written as internal; several defaults
            // leave the value untouched.
            if (meta.DefaultValues.Length == 1)
            {
                SetValue(meta.DefaultValues[0], true);
            }
        }

        public bool Process(ITraverser t)
        {
            return t.ProcessItem(this);
        }

        /// <summary>
        /// Only a request without a name returns this node; a value node has no named children.
        /// </summary>
        public IValueNode GetValueNode(string name = null)
        {
            if (name == null)
            {
                return this;
            }
            return null;
        }

        public IGroupNode GetGroupNode(string name = null)
        {
            return null;
        }

        public void GetChildNodes(IList<IDataNode> result, string nodeName, ExprNode predicate = null)
        {
            // A value node has no children, so the result list is left unchanged.
            return;
        }

        public virtual void SetValue(IConvertible value, bool intern = false)
        {
            bool wasModifed = this.IsModified;
            try
            {
                // The flag is set before writing even if the new value equals the old one, so
                // callers that test IsModified afterward see a change on every successful write.
                this.IsModified = true;
                propInfo.SetValue(classObject, value);
            }
            catch (Exception e)
            {
                this.IsModified = wasModifed;
                // A reflection failure, such as a wrong value type or a property without a setter,
                // restores the previous flag and is rethrown as DataNotFoundException.
                throw new DataNotFoundException("Could not set value on property " + propInfo.Name, e);
            }
        }

        public bool EqualsValue(IConvertible value)
        {
            IConvertible cur = Value;
            if (value == null && cur != null)
            {
                return false;
            }
            if (value != null && cur == null)
            {
                return false;
            }
            if (value == null && cur == null)
            {
                return true;
            }
            // Both are non-null here. The comparison uses the passed value's Equals, so a boxed
            // int 3 does not equal a stored long 3.
            return value.Equals(cur);
        }

        public bool GetBoolean()
        {
            // The check is on the declared type, with no conversion; e.g. a long property makes
            // GetInt throw and GetInt(7) return 7.
            if (propInfo.PropertyType == typeof(bool))
                return (bool)Value;
            else
                throw new DataNotFoundException(Name);
        }

        /// <summary>
        /// The default is used only on a type mismatch, not when the property holds its type's own
        /// default value.
        /// </summary>
        public bool GetBoolean(bool defaultVal)
        {
            if (propInfo.PropertyType == typeof(bool))
                return (bool)Value;
            else
                return defaultVal;
        }

        public virtual int GetInt()
        {
            if (propInfo.PropertyType == typeof(int))
                return (int)Value;
            else
                throw new DataNotFoundException(Name);
        }

        public virtual int GetInt(int defaultVal)
        {
            if (propInfo.PropertyType == typeof(int))
                return (int)Value;
            else
                return defaultVal;
        }

        public virtual long GetLong()
        {
            if (propInfo.PropertyType == typeof(long))
                return (long)Value;
            else
                throw new DataNotFoundException(Name);
        }

        public virtual long GetLong(long defaultVal)
        {
            if (propInfo.PropertyType == typeof(long))
                return (long)Value;
            else
                return defaultVal;
        }

        public virtual float GetFloat()
        {
            if (propInfo.PropertyType == typeof(float))
                return (float)Value;
            else
                throw new DataNotFoundException(Name);
        }

        public virtual float GetFloat(float defaultVal)
        {
            if (propInfo.PropertyType == typeof(float))
                return (float)Value;
            else
                return defaultVal;
        }

        public virtual double GetDouble()
        {
            if (propInfo.PropertyType == typeof(double))
                return (double)Value;
            else
                throw new DataNotFoundException(Name);
        }

        public virtual double GetDouble(double defaultVal)
        {
            if (propInfo.PropertyType == typeof(double))
                return (double)Value;
            else
                return defaultVal;
        }

        public DateTime GetDateTime()
        {
            if (propInfo.PropertyType == typeof(DateTime))
                return (DateTime)Value;
            else
                throw new DataNotFoundException(Name);
        }

        public DateTime GetDateTime(DateTime defaultVal)
        {
            if (propInfo.PropertyType == typeof(DateTime))
                return (DateTime)Value;
            else
                return defaultVal;
        }

        public string GetString()
        {
            // A null string property returns null rather than throwing.
            if (propInfo.PropertyType == typeof(string))
                return (string)Value;
            else
                throw new DataNotFoundException(Name);
        }

        public string GetString(string defaultVal)
        {
            if (propInfo.PropertyType == typeof(string))
                return (string)Value;
            else
                return defaultVal;
        }
    }
}
