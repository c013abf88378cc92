/*
 * Describes one kind of measurement offered to the user: a label, an icon and a list of FHIR
 * components. The first component doubles as the observation code. Lookups search the components
 * by coding code, then by code text. The GetComponent methods and GetObservation hand out results
 * of Clone() rather than the stored entries.
 */
using System.Collections.Generic;
using PeldeVan.Fhir.Data;


namespace ZaldaTia.Measure
{
	public class MeasurementType
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		/// <summary>
		/// The code of the first coding of the first entry. The ?. operators cover a missing code
		/// or coding array, but an empty Quantities list makes the indexer throw.
		/// </summary>
		public string MainCode { get { return Quantities[ 0 ]?.code?.coding?[ 0 ]?.code; } }
		public IList< FhirObsComponent > Quantities { get; set; } = new List< FhirObsComponent >();
		
		
		public MeasurementType() { }
				
		
		/// <summary>
		/// Every entry must have a non-null code, because code.coding is read without a null check.
		/// </summary>
		private FhirObsComponent FindFromCoding( string code )
		{
			foreach( FhirObsComponent comp in Quantities )
			{
				if( comp.code.coding != null ) foreach( FhirCoding c in comp.code.coding )
				{
					if( c.code == code )
					{
						return comp;
					}
				}
			}
			
			return null;
		}
		
		
		private FhirObsComponent FindFromText( string text )
		{
			foreach( FhirObsComponent comp in Quantities )
			{
				if( comp.code.text == text )
				{
					return comp;
				}
			}
			
			return null;
		}

		
		public bool HasCoding( string code )
		{
			if( FindFromCoding( code ) != null ) return true;
			return FindFromText( code ) != null;
		}
		
		
		/// <summary>
		/// When the concept has codings, only their codes are compared and its text is ignored. The
		/// text is used only when there are no codings.
		/// </summary>
		public bool HasCoding( FhirCodeableConcept code )
		{
			if( code.coding == null || code.coding.Length == 0 )
			{
				return FindFromText( code.text ) != null;
			}
			
			foreach( FhirCoding c in code.coding )
			{
				if( FindFromCoding( c.code ) != null ) return true;
			}
			
			return false;
		}


		/// <summary>
		/// Coding codes take priority over text: if one entry's code and another entry's text both
		/// equal the string, the entry with the code is returned.
		/// </summary>
		public FhirObsComponent GetComponent( string code )
		{
			FhirObsComponent comp = FindFromCoding( code );
			if( comp == null ) comp = FindFromText( code );
			if( comp != null ) return comp.Clone();
			
			return null;
		}
		
		
		public FhirObsComponent GetComponent( FhirCodeableConcept code )
		{
			if( code.coding == null || code.coding.Length == 0 )
			{
				FhirObsComponent comp = FindFromText( code.text );
				if( comp != null ) return comp.Clone();
			}
			else
			{
				foreach( FhirCoding c in code.coding )
				{
					FhirObsComponent comp = FindFromCoding( c.code );
					if( comp != null ) return comp.Clone();
				}
			}
			
			return null;
		}


		/// <summary>
		/// With one entry, that entry becomes both the code and the single component. With N
		/// entries, N−1 components are produced from indices 1 to N−1.
		/// </summary>
		public FhirObservation GetObservation()
		{
			FhirObservation o = new FhirObservation() { code = Quantities[ 0 ].code.Clone() };

			o.component = new List< FhirObsComponent >();
			
			if( Quantities.Count == 1 )
			{
				o.component.Add( Quantities[ 0 ].Clone() );
			}
			else
			{
				for( int i = 1; i < Quantities.Count; i++ )
				{
					o.component.Add( Quantities[ i ].Clone() );
				}
			}
			
			return o;
		}
	}	
}
