namespace VelriRen.Data
{
	//A model node. A model consists of a mix of metadata and data. 
	//Use as container. Only typed values can be non-null...
	public abstract class MetaNode 
	{
		/// <summary>
		/// Cardinality is a bit set of these flags. For example, CARD_ONE_OR_MORE = 2|1 = 3 and
		/// CARD_INSTANCE = 4|1 = 5.
		/// </summary>
		public const int CARD_FLAG_REQUIRED = 1;
		public const int CARD_FLAG_MULTIPLE = 2;
		public const int CARD_FLAG_INSTANCE = 4;

		//Some basic cardinalities
		public const int CARD_ZERO_OR_ONE = 0;
		public const int CARD_ONE = CARD_FLAG_REQUIRED;
		public const int CARD_ZERO_OR_MORE = CARD_FLAG_MULTIPLE;
		public const int CARD_ONE_OR_MORE = CARD_FLAG_MULTIPLE | CARD_FLAG_REQUIRED;
		public const int CARD_INSTANCE = CARD_FLAG_INSTANCE | CARD_FLAG_REQUIRED;
		public const int REQUIRED = CARD_ONE;
		public const int REPEAT_NONE = CARD_ZERO_OR_ONE;
		public const int REPEAT_TRUE = CARD_ZERO_OR_MORE;

		//Also used for drop mode...
		public const int UNKNOWN_ERROR = 0;
		public const int UNKNOWN_DROP_ILLEGAL = 1;
		public const int UNKNOWN_DROP_ALL = 2;

		public readonly string Name;
		public readonly int Cardinality = 1;
		public readonly bool ReadOnly = false; 

		public MetaNode(string name, int cardinality, bool readOnly)
		{
			Name = name;
			Cardinality = cardinality;
			ReadOnly = readOnly;
		}

		/// <summary>
		/// A cardinality of 0 (CARD_ZERO_OR_ONE) is neither required nor multiple.
		/// </summary>
		public bool IsRequired()
		{
			return ((Cardinality & CARD_FLAG_REQUIRED) != 0);
		}

		public bool IsMultiple()
		{
			return ((Cardinality & CARD_FLAG_MULTIPLE) != 0);
		}
	}
}
