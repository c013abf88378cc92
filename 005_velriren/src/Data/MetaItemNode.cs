/*
 * Leaf metadata node with a data type, optional default values, a unit and an optional validator.
 * IsValid checks a value against requiredness, then type, then the validator.
 */
using System;

namespace VelriRen.Data
{
	public class MetaItemNode : MetaNode
	{
		public readonly MetaDataType DataType = MetaType.NOTYPE;
		public readonly IConvertible[] DefaultValues;
		public readonly int Unit;
		protected IDataValidator validator = null;

		public MetaItemNode(string name, MetaDataType type, IDataValidator val = null)
			: this(name, type, 0, 0, false, val)
		{
		}


		public MetaItemNode(string name, IConvertible defaultValue, int unit = 0) 
			: base(name, 0, false)
		{
			if (defaultValue == null)
			{
				DataType = MetaType.NOTYPE;
				DefaultValues = null;
			}
			else
			{
				// The type is inferred from the default, e.g. a short maps to INTEGER and a
				// decimal to DOUBLE.
				DataType = MetaType.FindDataType(defaultValue);
				DefaultValues = new IConvertible[1];
				DefaultValues[0] = defaultValue;
			}
			Unit = unit; 
		}

		public MetaItemNode(string name, MetaDataType type, int cardinality, int unit = 0, bool readOnly = false, IDataValidator val = null, params IConvertible[] defaultVal)
			: base(name, cardinality, readOnly) 
		{
			DataType = type;

			// An empty params array is stored as null, so DefaultValues is null when no default is
			// given.
			if (defaultVal.Length == 0)
				DefaultValues = null;
			else
				DefaultValues = defaultVal;

			Unit = unit;
			validator = val;
		}

		//Test if type is typed. 
		public bool IsTyped()
		{
			return DataType != MetaType.NOTYPE;
		}

		public MetaItemNode SetValidator(IDataValidator val)
		{
			this.validator = val;
			return this; 
		}

		public virtual bool IsValid(IConvertible value)
		{
			if (value == null)
			{
				if (IsRequired())
					return false;
				else
					return true; 
			}

			if (IsTyped())
			{
				// A value passes if its TypeCode matches exactly or it maps to the same
				// MetaDataType, so a short is accepted by an INTEGER node.
				if (DataType.Code != value.GetTypeCode() && DataType != MetaType.FindDataType(value))
					return false; 
			}

			return (validator == null) ? true : validator.IsValid(value); 
		}
	}
}
