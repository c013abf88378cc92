/*
 * Describes value types as a TypeCode paired with a conversion delegate. MetaType holds the
 * predefined types, and FindDataType maps a runtime value to one of them. Converters return null
 * instead of throwing when a value cannot be converted.
 */
using System;
using System.Globalization;

namespace VelriRen.Data
{
	public struct MetaDataType
	{
		public delegate IConvertible ConvertDelegate(IConvertible val);

		private readonly TypeCode code;
		public TypeCode Code => code;
		public ConvertDelegate Convert;

		public MetaDataType(TypeCode c, ConvertDelegate con)
		{
			code = c;
			Convert = con;
		}

		/// <summary>
		/// Equality looks only at Code, so two types with the same code but different converters
		/// compare equal.
		/// </summary>
		public static bool operator == (MetaDataType a , MetaDataType b) 
		{
			return a.Code == b.Code;
		}

		public static bool operator !=(MetaDataType a , MetaDataType b)
		{
			return (a.Code != b.Code);
		}

		/// <summary>
		/// These ranges rely on TypeCode order: SByte through UInt64 are integers and Single
		/// through Decimal are floating, so Decimal counts as float here.
		/// </summary>
		public bool IsInteger() => Code >= TypeCode.SByte && Code <= TypeCode.UInt64;
		public bool IsFloat() => Code >= TypeCode.Single && Code <= TypeCode.Decimal;
		public bool IsNumeric() => Code >= TypeCode.SByte && Code <= TypeCode.Decimal;

		public override bool Equals(object obj)
		{
			if (obj is MetaDataType)
				return ((MetaDataType)obj).Code == this.Code;
			return false;
		}

		public override int GetHashCode()
		{
			return this.Code.GetHashCode(); 
		}
	}

	public class MetaType
	{
		/// <summary>
		/// TypeCode.Object marks an untyped value, and its converter returns the input unchanged.
		/// </summary>
		public static readonly MetaDataType NOTYPE = new MetaDataType(TypeCode.Object, val => { return val; }); //No type check!

		public static readonly MetaDataType BOOLEAN = new MetaDataType(TypeCode.Boolean, val => {
			string v = val.ToString();
			// Only "0", "1", "true" and "false" (in any case) are accepted; anything else, like
			// "yes", gives null.
			if (v.Equals("0") || v.Equals("false", StringComparison.OrdinalIgnoreCase)) { return false; }
			if (v.Equals("1") || v.Equals("true", StringComparison.OrdinalIgnoreCase)) { return true; }
			return null;
		} );

		public static readonly MetaDataType INTEGER = new MetaDataType(TypeCode.Int32, val => {
			try { return val.ToInt32(CultureInfo.InvariantCulture); } catch (Exception) { return null; }
		} );

		public static readonly MetaDataType LONG = new MetaDataType(TypeCode.Int64, val => {
			try { return val.ToInt64(CultureInfo.InvariantCulture); } catch (Exception) { return null; } 
		} );

		public static readonly MetaDataType FLOAT = new MetaDataType(TypeCode.Single, val => {
			// The current culture is tried first, and the invariant culture only if that throws;
			// if both fail, the result is null.
			try { return val.ToSingle(CultureInfo.CurrentCulture); } catch (Exception) { }
			try { return val.ToSingle(CultureInfo.InvariantCulture); } catch (Exception) { return null; } 
		} );

		public static readonly MetaDataType DOUBLE = new MetaDataType(TypeCode.Double, val => {
			try { return val.ToDouble(CultureInfo.CurrentCulture); } catch (Exception) { }
			try { return val.ToDouble(CultureInfo.InvariantCulture); } catch (Exception) { return null; } 
		} );

		public static readonly MetaDataType DATETIME = new MetaDataType(TypeCode.DateTime, val => {
			try { return val.ToDateTime(CultureInfo.CurrentCulture); } catch (Exception) { }
			try { return val.ToDateTime(CultureInfo.InvariantCulture); } catch (Exception) { return null; } 
		} );

		public static readonly MetaDataType STRING = new MetaDataType(TypeCode.String, val => { return val.ToString(); }); //Always string representation

		public static MetaDataType FindDataType(IConvertible o)
		{
			if (o.GetTypeCode() == BOOLEAN.Code)
				return BOOLEAN;
			// Signed and unsigned types up to Int32 map to INTEGER and wider ones to LONG: a uint
			// 5 becomes LONG, while a byte becomes INTEGER.
			if (o.GetTypeCode() >= TypeCode.SByte && o.GetTypeCode() <= TypeCode.Int32)
				return INTEGER;
			if (o.GetTypeCode() > TypeCode.Int32 && o.GetTypeCode() <= TypeCode.UInt64)
				return LONG;
			if (o.GetTypeCode() == FLOAT.Code)
				return FLOAT;
			// Decimal is grouped with DOUBLE; Char and any other code fall through to NOTYPE.
			if (o.GetTypeCode() == DOUBLE.Code || o.GetTypeCode() == TypeCode.Decimal)
				return DOUBLE;
			if (o.GetTypeCode() == DATETIME.Code)
				return DATETIME;
			if (o.GetTypeCode() == STRING.Code)
				return STRING; 

			return NOTYPE;
		}
	}
}
