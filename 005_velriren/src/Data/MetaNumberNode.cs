/*
 * Numeric item node that adds optional minimum and maximum bounds to the base type and validator
 * checks.
 */
using System;

namespace VelriRen.Data
{
	//Contains a NaN min or max value means "not set". 
	public class MetaNumberNode : MetaItemNode
	{
		public double MinValue { get; set; } = double.NaN;
		public double MaxValue { get; set; } = double.NaN;

		/// <summary>
		/// Delegates to the third constructor with cardinality 0 (zero or one), unit 0 and no
		/// defaults.
		/// </summary>
		public MetaNumberNode(string name, MetaDataType type, double minVal = double.NaN, double maxVal = double.NaN)
			: this(name, type, 0, 0, false )
		{
			MinValue = minVal;
			MaxValue = maxVal;
		}

		public MetaNumberNode(string name, IConvertible defaultValue, double minVal = double.NaN, double maxVal = double.NaN, int unit = 0)
			: base(name, defaultValue, unit)
		{
			// Rejects non-numeric inferred types, e.g. a string default throws.
			if (DataType != MetaType.NOTYPE && !DataType.IsNumeric()) //Since defaultValue null is allowed, NOTYPE is allowed. 
				throw new ArgumentException("MetaNumberNode must have numeric MetaDataType");

			MinValue = minVal;
			MaxValue = maxVal;
		}

		public MetaNumberNode(string name, MetaDataType type, int cardinality, int unit, bool readOnly = false, IDataValidator val = null, params IConvertible[] defaultVal)
			: base(name, type, cardinality, unit, readOnly, val, defaultVal )
		{
			if (DataType != MetaType.NOTYPE && !DataType.IsNumeric())
				throw new ArgumentException("MetaNumberNode must have numeric MetaDataType");
		}

		public override bool IsValid(IConvertible value)
		{
			if (value != null)
			{ 
				try
				{ 
					// Values that cannot convert to double, such as a non-numeric string, are
					// invalid.
					double v = Convert.ToDouble(value);
					// A NaN bound makes the comparison false, so an unset bound never rejects;
					// with MinValue 0, the value -1 is rejected.
					if (MinValue != double.NaN && v < MinValue)
						return false;
					if (MaxValue != double.NaN && v > MaxValue)
						return false; 
				}
				catch (Exception ) //Not convertible...
				{ 
					return false;
				}
			}
			return base.IsValid(value);
		}
	}
}
