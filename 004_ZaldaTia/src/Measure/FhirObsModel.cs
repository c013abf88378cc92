/*
 * Turns an ObservationTemplate into an editable form model and then writes the entered values back
 * into that same template. The constructor calls CreateContent, which adds one required numeric
 * metadata item and one form field per usable component under the "form" group. It also adds a
 * read-only effectiveDateTime field, fills it with the current time and binds the form to this
 * model. GetObservation later walks the components again with the same skip rules and key choice,
 * so each component finds the node created for it.
 */
using System;

using VelriRen;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Log;

using VelriRen.UI;
using VelriRen.UI.Model;

using PeldeVan.Fhir.Data;


namespace ZaldaTia.Measure
{
public class FhirObsModel : ModelHandle
{
	public static readonly int MES_DONE = 99;
	
	private ObservationTemplate observation;
	private MultiPageModel form;
	
	
	/// <summary>
	/// CreateContent runs here, so the form exists as soon as the constructor returns and GetForm
	/// never returns null afterwards.
	/// </summary>
	public FhirObsModel( Logger logger, ObservationTemplate otemp ) : base( logger, 32 )
	{
		this.observation = otemp;
		CreateContent();
	}
	
	
	public FormModel GetForm()
	{
		return form;
	}
	
	
	/// <summary>
	/// Meant to run once per instance; if context nodes already exist, it throws instead of
	/// building a second tree.
	/// </summary>
	protected void CreateContent()
	{
		if( contextNodes != null ) throw new InvalidOperationException( "Model already has content" );
		log.Info( "Creating model and form from FHIR Observation" );

		MetaGroupNode rootNode = new MetaGroupNode( "form" );

		// The observation id, or "observation" when it has none, becomes the form's view id.
		string viewid = (observation.id != null)? observation.id: "observation";
		form = new MultiPageModel( viewid, log );
		
		// The form title is the display of the first code coding, or else the first identifier
		// value. A template with no codings and identifier "Blodtrykk" gets that identifier as its
		// title; if both are missing, the title stays null.
		if( observation.code?.coding != null && observation.code.coding.Length > 0 )
			form.Label = observation.code.coding[ 0 ].display;
		
		if( form.Label == null && observation.identifier != null && observation.identifier.Count > 0 )
			form.Label = observation.identifier[ 0 ].value;

		form.SubmitAction = new ActionItem( "affirmative" ) { Label = HealthStrings.measure_result_send };
		FormPage page = new FormPage()
		{
			Label = form.Label, 
			Info = HealthStrings.measure_manual_info
		};

		string loinccode;
		FhirCoding coding;
		// Each component's data key is the code of its first coding, or its code text when it has
		// no codings. Components with no code, with neither codings nor text, or marked
		// "not-applicable-to-manual" get no field. GetObservation must skip the same components.
		if( observation.component != null ) foreach( var comp in observation.component )
		{
			if( comp.code == null )
			{
				log.Warn( "Observation component with no code - skipped" ); continue;
			}
			
			if( comp.dataAbsentReason?.text != null && comp.dataAbsentReason.text == "not-applicable-to-manual" )
			{
				continue;
			}
			
			if( comp.code.coding == null || comp.code.coding.Length == 0 )
			{
				if( comp.code.text == null || comp.code.text == "" )
				{
					log.Warn( "Observation component code needs either text or coding" );
					continue;
				}
				
				loinccode = comp.code.text;
				coding = null;
			}
			else
			{
				coding = comp.code.coding[ 0 ];
				loinccode = coding.code;
			}
			
			// Every entered value is a required double, so the form cannot be submitted with an
			// empty field.
			rootNode.PutNode( new MetaItemNode( loinccode, MetaType.DOUBLE, MetaNode.REQUIRED ) );

			// Form UI element for data entry
			
			string itemlabel = null;
			
			// The label is the component text when it has no codings. Otherwise it is the
			// Loinc.Labels entry for the code, then the coding display, then the component text,
			// then "". A unit is appended as " (unit)". A component with display "Puls" and unit
			// "" ends up labelled "Puls ()".
			if( coding == null ) 
				itemlabel = comp.code.text;
			else if( coding.code != null && Loinc.Labels.ContainsKey( coding.code ) ) 
				itemlabel = Loinc.Labels[ coding.code ];
			else if( coding.display != null ) 
				itemlabel = coding.display;
			else if( comp.code.text != null )
				itemlabel = comp.code.text;
			else
				itemlabel = "";

			if( comp.valueQuantity?.unit != null ) 
				itemlabel = itemlabel + " (" + comp.valueQuantity.unit + ")";

			// The path ":form/<key>" binds the field to the metadata item of the same key inside
			// the "form" group node.
			DataItem item = new DataItem( loinccode, ":form/" + loinccode )
			{
				Label = itemlabel,
				InvalidString = LibStrings.common_form_invalidnum
			};
			
			page.AddItem( item );
		}
		
		rootNode.PutNode( new MetaItemNode( "effectiveDateTime", MetaType.STRING ) );
		// This format includes milliseconds and the UTC offset. The same string is written below
		// and in SetTimestamp, and DateTimeOffset.Parse reads it back in GetObservation.
		DateTimeItem titem = new DateTimeItem( "effectiveDateTime", ":form/effectiveDateTime", "yyyy-MM-dd'T'HH':'mm':'ss.fffzzz" );
		titem.Label = HealthStrings.measure_observation_time;
		titem.InputFlags |= DateTimeItem.Flags.READONLY;
		
		page.AddItem( titem );
		form.AddItem( page );

		// The metadata must be in place before InitFromMeta builds the data nodes from it, and
		// those nodes must exist before SetValue can write to them.
		metaData.PutNode( rootNode );

		InitFromMeta();

		// SetValue is wrapped in a transaction here and in SetTimestamp.
		StartTransaction( null );
		SetValue( ":form/effectiveDateTime", DateTimeOffset.Now.ToString( "yyyy-MM-dd'T'HH':'mm':'ss.fffzzz" ) );
		CommitTransaction();

		log.Info( "DataModel initialized from FHIR Observation" );

		form.DataCon( this, null );
	}


	/// <summary>
	/// Replaces the prefilled time, for example with the moment a measurement was taken.
	/// </summary>
	public void SetTimestamp( DateTimeOffset ts )
	{
		StartTransaction( null );
		SetValue( ":form/effectiveDateTime", ts.ToString( "yyyy-MM-dd'T'HH':'mm':'ss.fffzzz" ) );
		CommitTransaction();
	}
	
	
	/// <summary>
	/// Updates the template passed to the constructor in place and returns that same object. A
	/// component gets a value only when its node has a value and it already has a valueQuantity;
	/// components without one are left unchanged.
	/// </summary>
	public ObservationTemplate GetObservation()
	{
		log.Info( "Copy form data into FHIR Observation object" );
		
		IGroupNode fnode = data.GetGroupNode( "form" );

		IValueNode n;
		if( observation.component != null ) foreach( var comp in observation.component )
		{
			if( comp.code == null ) continue;
			string reason = comp.dataAbsentReason?.text;
			if( reason != null && reason == "not-applicable-to-manual" ) continue;

			string code;
			if( comp.code.coding == null || comp.code.coding.Length == 0 )
			{
				if( comp.code.text == null || comp.code.text == "" ) continue;
				code = comp.code.text;
			}
			else
			{
				code = comp.code.coding[ 0 ].code;
			}

			// The key must match the one CreateContent chose; if no node is found, a warning is
			// logged and the component keeps its previous value.
			n = fnode.GetValueNode( code );
			if( n == null ) 
			{
				log.Warn( "Could not find data node for form item ${0}", code ); continue;
			}
			if( n.Value != null && comp.valueQuantity != null ) 
				comp.valueQuantity.value = n.GetDouble();
		}
		
		n = fnode.GetValueNode( "effectiveDateTime" );
		if( n != null && n.Value != null )
		{
			log.Debug( "Observation DateTime: ${0}", n.GetString() );
			observation.effectiveDateTime = DateTimeOffset.Parse( n.GetString() );
		}
		
		return observation;
	}
	
}

}
