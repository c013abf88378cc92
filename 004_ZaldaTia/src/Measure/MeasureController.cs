/*
 * Module controller for measurements. It keeps the session and data layer handed to it through the
 * session callbacks and holds a fixed list of measurement types built once in the constructor. The
 * FindMeasType lookups scan that list in order and return the first type containing a matching
 * code. DoObservationTask opens the observation task view, asking first when the task's
 * observation is marked as not manual. MakeObservation is the hook that the measurement buttons
 * reach through MeasurementsVM; here it does nothing and returns false.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using VelriRen.App;
using VelriRen.Log;

using VelriRen.UI;
using VelriRen.UI.Model;
using VelriRen.XF;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;
using VelriRen.Session;
using VelriRen.Data;
using VelriRen.Data.Model;

namespace ZaldaTia.Measure
{

public class MeasureController : ModuleController, ISessionModule
{
	public const string MODULE_ID = "Measure";
	public const string OBSERVATION_TASK = "obsTask";
	public const string MEASUREMENTS_VIEW = "bleMeasurements";
	public const string DATAENTRY_VIEW = "bleDataEntry";
	public const string SEND_VIEW = "bleSend";

	/// <summary>
	/// Set by OnDataLayer and cleared by OnLogout; it is null before the first call and after
	/// logout.
	/// </summary>
	protected IDataLayer dataLayer;
	/// <summary>
	/// Replaced on login and on every session update; OnLogout leaves it set.
	/// </summary>
	protected ISessionData session;
	protected IList< MeasurementType > measurements;
	
	
	public MeasureController( DralavanApp app, ModuleDef def ) : base( app, def ) 
	{
		// DefineMeasTypes is virtual, so a subclass can supply its own list here.
		measurements = DefineMeasTypes();
	}
	
	
	public IList< MeasurementType > GetMeasurementTypes() 
	{
		return measurements;
	}
	

	/// <summary>
	/// Returns the first type in list order, so a code shared by two types resolves to the earlier
	/// one. "8867-4" is in both the first and the last type, and this method returns the first. A
	/// string that equals some component's code text also matches.
	/// </summary>
	public MeasurementType FindMeasType( string code )
	{
		for( int i = 0; i < measurements.Count; i++ )
		{
			if( measurements[ i ].HasCoding( code ) ) return measurements[ i ];
		}
		
		return null;
	}
	
	
	/// <summary>
	/// Matches on any of the concept's codings, or on its text when it has no codings.
	/// </summary>
	public MeasurementType FindMeasType( FhirCodeableConcept cc )
	{
		for( int i = 0; i < measurements.Count; i++ )
		{
			if( measurements[ i ].HasCoding( cc ) ) return measurements[ i ];
		}
		
		return null;
	}
	
	
	public virtual void OnLogin( SessionAuth sa, ISessionData sd )
	{
		this.session = sd;
	}
	
	
	public void OnSessionUpdate( SessionAuth sa, ISessionData sd )
	{
		this.session = sd;
	}
	
	
	public void OnDataLayer( IDataLayer dataLayer )
	{
		this.dataLayer = dataLayer;
	}
	
	public virtual void OnLogout( bool clearPersisted )
	{
		dataLayer = null;
	}


	public override IDataLayer GetDataLayer()
	{
		return dataLayer;
	}
	
	
	/// <summary>
	/// Only an explicit manual == false triggers the yes/no prompt, and the view opens only if the
	/// user confirms. When manual is null or true, the view opens without asking.
	/// </summary>
	public virtual async void DoObservationTask( Task task )
	{
		bool? man = task.observation.manual;
		
		if( man != null && man == false )
		{
			if( await Gui.ShowPromptYesNo( HealthStrings.measure_manual_prompt, HealthStrings.measure_manual_confirm ) )
				Gui.RequestView( new ObservationTask( this, OBSERVATION_TASK, task ), ViewMode.VIEW );
			return;
		}
		
		Gui.RequestView( new ObservationTask( this, OBSERVATION_TASK, task ), ViewMode.VIEW );
	}

	
	/// <summary>
	/// Receives the MainCode of the button chosen on the measurements page. This implementation
	/// reports false, and overrides supply the real behaviour.
	/// </summary>
	public virtual bool MakeObservation( string codingText )
	{
		return false;
	}
	

	/// <summary>
	/// Builds an observation with three coded components. Each component has both a coding and a
	/// text, and each has a valueQuantity with a unit but no value.
	/// </summary>
	private FhirObservation TestObservation()
	{
			FhirObsComponent systolic = new FhirObsComponent()
			{
				code = new FhirCodeableConcept
				{
					coding = new FhirCoding[] 
					{ 
						new FhirCoding() 
						{ 
							system = "http://loinc.org", 
							code = "8480-6", 
							display = "Systolisk" 
						 } 
					},
					text = "bloodPressure.systolic"
		},
			valueQuantity = new FhirQuantity { unit = "mmHg" }
			};
			FhirObsComponent diastolic = new FhirObsComponent()
			{
				code = new FhirCodeableConcept
				{
					coding = new FhirCoding[] 
					{ 
						new FhirCoding() 
						{ 
							system = "http://loinc.org", 
							code = "8462-4", 
							display = "Diastolisk" 
						 } 
					},
					text = "bloodPressure.diastolic"
				},
				valueQuantity = new FhirQuantity { unit = "mmHg" }
			};
			FhirObsComponent pulse = new FhirObsComponent()
			{
				code = new FhirCodeableConcept
				{
					coding = new FhirCoding[] 
					{ 
						new FhirCoding() 
						{ 
							system = "http://loinc.org", 
							code = "8867-4",
							display = "Puls"
						 } 
					},
					text = "heartRate"
				},
				valueQuantity = new FhirQuantity { unit = "" }
			};
			FhirObservation o = new FhirObservation()
			{
				identifier = new List< FhirIdentifier >() { new FhirIdentifier() { value = "Blodtrykk" } },
				
				status = "preliminary",
				code = new FhirCodeableConcept
				{
					coding = new FhirCoding[] 
					{ 
						new FhirCoding() { system = "http://loinc.org", code = "55417-0" } 
					}
				},
				component = new List< FhirObsComponent >() { systolic, diastolic, pulse }
			};
			
			return o;
	}
		
		
	/// <summary>
	/// In every type, Quantities[0] supplies the observation code through MainCode and
	/// MeasurementType.GetObservation. Only entries from index 1 onward become components when a
	/// type has more than one entry. In the first four types, that leading entry carries no
	/// valueQuantity.
	/// </summary>
	protected virtual List< MeasurementType > DefineMeasTypes()
	{
		List< MeasurementType > types = new List< MeasurementType >();
		
		// Four entries: a leading code followed by three measured components. GetObservation
		// therefore yields three components.
		MeasurementType bp = new MeasurementType() 
		{ 
			Label = HealthStrings.loinc_55417_0, Icon = "obs_heartb.png" 
		};
		
		bp.Quantities.Add( new FhirObsComponent()
		{
			code = new FhirCodeableConcept
			{
				coding = new FhirCoding[] 
				{ 
					new FhirCoding() { system = "http://loinc.org", code = "55417-0" } 
				}
			}
		} );
		
		bp.Quantities.Add( new FhirObsComponent()
		{
			code = new FhirCodeableConcept
			{
				coding = new FhirCoding[] 
				{ 
					new FhirCoding() { system = "http://loinc.org", code = "8480-6" } 
				}
			},
			valueQuantity = new FhirQuantity 
			{ 
				unit = "mmHg", system = "http://unitsofmeasure.org", code = "mm[Hg]"
			}
		} );
		
		bp.Quantities.Add( new FhirObsComponent()
		{
			code = new FhirCodeableConcept
			{
				coding = new FhirCoding[] 
				{ 
					new FhirCoding() { system = "http://loinc.org", code = "8462-4" } 
				}
			},
			valueQuantity = new FhirQuantity 
			{ 
				unit = "mmHg", system = "http://unitsofmeasure.org", code = "mm[Hg]"
			}
		} );
		
		bp.Quantities.Add( new FhirObsComponent()
		{
			code = new FhirCodeableConcept
			{
				coding = new FhirCoding[] 
				{ 
					new FhirCoding() { system = "http://loinc.org", code = "8867-4" } 
				}
			},
			valueQuantity = new FhirQuantity 
			{ 
				unit = "", system = "http://unitsofmeasure.org", code = "/min"
			}
		} );

		types.Add( bp );
		
		// The leading code plus one mmol/L component.
		MeasurementType glc = new MeasurementType() { Label = HealthStrings.loinc_43151_0, Icon = "obs_glucose.png" };
		
		glc.Quantities.Add( new FhirObsComponent()
		{
			code = new FhirCodeableConcept
			{
				coding = new FhirCoding[] 
				{ 
					new FhirCoding() { system = "http://loinc.org", code = "43151-0" } 
				}
			}
		} );

		glc.Quantities.Add( new FhirObsComponent()
		{
			code = new FhirCodeableConcept
			{
				coding = new FhirCoding[] 
				{ 
					new FhirCoding() { system = "http://loinc.org", code = "14743-9" } 
				}
			},
			valueQuantity = new FhirQuantity 
			{ 
				unit = "mmol/L", system = "http://unitsofmeasure.org", code = "mmol/L"
			}
		} );
		
		types.Add( glc );
		
		// A single entry, so GetObservation copies it both as the observation code and as the only
		// component.
		MeasurementType wt = new MeasurementType() { Label = HealthStrings.loinc_29463_7, Icon = "obs_weight.png" };
		
		wt.Quantities.Add( new FhirObsComponent()
		{
			code = new FhirCodeableConcept
			{
				coding = new FhirCoding[] 
				{ 
					new FhirCoding() { system = "http://loinc.org", code = "29463-7" } 
				}
			},
			valueQuantity = new FhirQuantity 
			{ 
				unit = "kg", system = "http://unitsofmeasure.org", code = "kg"
			}
		} );

		types.Add( wt );
		
		MeasurementType tm = new MeasurementType() { Label = HealthStrings.loinc_35095_9, Icon = "obs_temp.png" };

		tm.Quantities.Add( new FhirObsComponent()
		{
			code = new FhirCodeableConcept
			{
				coding = new FhirCoding[] 
				{ 
					new FhirCoding() { system = "http://loinc.org", code = "35095-9" } 
				}
			}
		} );
				
		tm.Quantities.Add( new FhirObsComponent()
		{
			code = new FhirCodeableConcept
			{
				coding = new FhirCoding[] 
				{ 
					new FhirCoding() { system = "http://loinc.org", code = "8310-5" } 
				}
			},
			valueQuantity = new FhirQuantity 
			{ 
				unit = "°C", system = "http://unitsofmeasure.org", code = "cel"
			}
		} );

		types.Add( tm );
		
		// Its first entry carries a "%" quantity, but with two entries GetObservation keeps only
		// the second ("/min") as a component.
		MeasurementType sat = new MeasurementType() { Label = HealthStrings.loinc_59408_5, Icon = "obs_oxy.png" };
		
		sat.Quantities.Add( new FhirObsComponent()
		{
			code = new FhirCodeableConcept
			{
				coding = new FhirCoding[] 
				{ 
					new FhirCoding() { system = "http://loinc.org", code = "59408-5" } 
				}
			},
			valueQuantity = new FhirQuantity 
			{ 
				unit = "%", system = "http://unitsofmeasure.org", code = "%" 
			}
		} );

		sat.Quantities.Add( new FhirObsComponent()
		{
			code = new FhirCodeableConcept
			{
				coding = new FhirCoding[] 
				{ 
					new FhirCoding() { system = "http://loinc.org", code = "8867-4" } 
				}
			},
			valueQuantity = new FhirQuantity 
			{ 
				unit = "", system = "http://unitsofmeasure.org", code = "/min" 
			}
		} );
		
		types.Add( sat );

		return types;
	}
	
}


}
