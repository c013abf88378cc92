using System;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.History {
	// One observation as a row of the history list
	public class HistoryObservation {
		// The observation shown
		public FhirObservation Observation { get; private set; }
		// The time of the observation, used for sorting
		public DateTimeOffset Time { get { return Observation.effectiveDateTime; } }
		// The observation type, shown as the row heading
		public string Name { get { return Loinc.GetFhirObsType( Observation ); } }
		// The local time of the observation as text
		public string TimeString { get { return Time.LocalDateTime.ToString(); } }
		// True if the row shows only its heading
		public bool IsContracted { get; set; }

		/// <summary>
		/// The observation must not be null, because Time, Name and TimeString read it on every
		/// access.
		/// </summary>
		public HistoryObservation( FhirObservation obs ) { Observation = obs; }
	}
}
