/*
 * Holds one IConvertible value whose meta, when set, decides read-only access, type conversion,
 * validity and the Clear default. SetValue is the one path for writes and marks the node modified
 * only when the value changes. The typed getters each come in two kinds: one throws
 * DataNotFoundException on null or an unfitting type, and the other returns the default given.
 */
using System;
using System.Globalization;

namespace VelriRen.Data
{
    /// <summary>
    /// Leaf node of a data tree holding one simple value, typed by its MetaItemNode.
    /// </summary>
    public class DataValueNode : DataNode, IValueNode
    {
        protected MetaItemNode meta;
        protected IConvertible value;

        public DataValueNode(string name, IConvertible value) : base(name)
        {
            this.value = value;
        }

        /// <summary>
        /// The name is taken from the meta node, so it always matches for later CheckMeta calls.
        /// </summary>
        public DataValueNode(MetaItemNode meta, IConvertible value) : base(meta.Name)
        {
            this.meta = meta;
            this.value = value;
        }

        public override MetaNode Meta
        {
            get { return meta; }
            // Goes through ValueMeta so the same name and type checks apply to both setters.
            set { ValueMeta = (MetaItemNode)CheckMeta(value); }
        }

        public MetaItemNode ValueMeta
        {
            get { return meta; }
            set { meta = (MetaItemNode)CheckMeta(value); }
        }

        /// <summary>
        /// A node without meta counts as valid whatever its value.
        /// </summary>
        public override bool IsValid => meta?.IsValid(value) ?? true;

        public IConvertible Value
        {
            get { return value; }
            set { SetValue(value); }
        }

        private MetaNode CheckMeta(MetaNode m)
        {
            if (m == null)
                return null;
            if (m.Name != Name)
                throw new DataRestrictionException("Can't set MetaNode on DataNode with different name");
            if (!(m is MetaItemNode))
                throw new DataRestrictionException("Value node needs an item meta node");
            return m;
        }

        public void SetValue(IConvertible v, bool intern = false)
        {
            // Passing intern = true bypasses the read-only check; Clear uses it so read-only nodes
            // can still be reset.
            if (meta != null && meta.ReadOnly && !intern)
                throw new DataRestrictionException(READONLY_EX);
            // A typed meta converts the value first, for example turning text into its typed
            // value; a null conversion result rejects the value. A null value skips conversion.
            if (v != null && meta != null && meta.IsTyped())
            {
                IConvertible conv = meta.DataType.Convert(v);
                if (conv == null)
                    throw new DataRestrictionException("Value '" + v + "' does not fit the type of " + Name);
                v = conv;
            }
            // An equal value leaves IsModified untouched, so setting the same value twice marks
            // nothing.
            if (!EqualsValue(v))
            {
                value = v;
                IsModified = true;
            }
        }

        public bool EqualsValue(IConvertible v)
        {
            // Two nulls are equal; null is never equal to a value.
            if (v == null || value == null)
                return v == null && value == null;
            return v.Equals(value);
        }

        public override void Clear()
        {
            // Exactly one default value becomes the value; none or several give null. Either way
            // the node is marked modified only if the value changed.
            if (meta?.DefaultValues != null && meta.DefaultValues.Length == 1)
                SetValue(meta.DefaultValues[0], true);
            else
                SetValue(null, true);
        }

        public override bool Process(ITraverser t)
        {
            return t.ProcessItem(this);
        }

        public override IValueNode GetValueNode(string name = null)
        {
            // A leaf returns itself only when no child name is given.
            return name == null ? this : null;
        }

        public override string ToString()
        {
            return Name + "=" + value?.ToString();
        }

        private T Get<T>(Func<IConvertible, T> conv)
        {
            // A null value is reported separately from a value of the wrong type, and conversion
            // errors are wrapped with the node's name.
            if (value == null)
                throw new DataNotFoundException(Name, DataNotFoundException.REASON_NULL);
            try
            {
                return conv(value);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new DataNotFoundException("Value of " + Name + " has another type", e);
            }
        }

        private T Get<T>(Func<IConvertible, T> conv, T defaultVal)
        {
            try
            {
                // Never throws for null or for the three conversion errors; for example, value
                // "abc" with GetInt(7) returns 7.
                return value == null ? defaultVal : conv(value);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return defaultVal;
            }
        }

        /// <summary>
        /// A null from MetaType.BOOLEAN becomes a FormatException, so both variants treat it like
        /// any other failed conversion.
        /// </summary>
        public bool GetBoolean() => Get(v => (bool?)MetaType.BOOLEAN.Convert(v) ?? throw new FormatException());
        public bool GetBoolean(bool defaultVal) => Get(v => (bool?)MetaType.BOOLEAN.Convert(v) ?? throw new FormatException(), defaultVal);
        /// <summary>
        /// The invariant culture makes a text value "1.5" give GetDouble() 1.5 whatever the
        /// device's locale is.
        /// </summary>
        public int GetInt() => Get(v => v.ToInt32(CultureInfo.InvariantCulture));
        public int GetInt(int defaultVal) => Get(v => v.ToInt32(CultureInfo.InvariantCulture), defaultVal);
        public long GetLong() => Get(v => v.ToInt64(CultureInfo.InvariantCulture));
        public long GetLong(long defaultVal) => Get(v => v.ToInt64(CultureInfo.InvariantCulture), defaultVal);
        public float GetFloat() => Get(v => v.ToSingle(CultureInfo.InvariantCulture));
        public float GetFloat(float defaultVal) => Get(v => v.ToSingle(CultureInfo.InvariantCulture), defaultVal);
        public double GetDouble() => Get(v => v.ToDouble(CultureInfo.InvariantCulture));
        public double GetDouble(double defaultVal) => Get(v => v.ToDouble(CultureInfo.InvariantCulture), defaultVal);
        public DateTime GetDateTime() => Get(v => v.ToDateTime(CultureInfo.InvariantCulture));
        public DateTime GetDateTime(DateTime defaultVal) => Get(v => v.ToDateTime(CultureInfo.InvariantCulture), defaultVal);
        public string GetString() => Get(v => v.ToString(CultureInfo.InvariantCulture));
        public string GetString(string defaultVal) => Get(v => v.ToString(CultureInfo.InvariantCulture), defaultVal);
    }
}
