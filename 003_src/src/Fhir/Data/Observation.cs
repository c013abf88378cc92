using System;
using System.Collections.Generic;

namespace PeldeVan.Fhir.Data
{
    /// <summary>
    /// A measurement of the patient (getConcreteObservations, getConcreteObservationById, CarePlan activities).
    /// </summary>
    public class FhirObservation
    {
        public string id { get; set; }
        public List<FhirIdentifier> identifier { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Not nullable: an observation without effectiveDateTime reads with
        /// default(DateTimeOffset).
        /// </summary>
        public DateTimeOffset effectiveDateTime { get; set; }
        public FhirCodeableConcept code { get; set; }
        public List<FhirObsComponent> component { get; set; }
        public List<FhirAnnotation> note { get; set; }
    }

    /// <summary>
    /// The observation a task asks for; filled in and sent back as the GraphQL ObservationInput.
    /// </summary>
    public class ObservationTemplate : FhirObservation
    {
        /// <summary>
        /// manual is nullable, so with null-ignoring settings it is left out of the input instead
        /// of being sent as false.
        /// </summary>
        public bool? manual { get; set; }
        public List<FhirReference> instantiates { get; set; }
    }

    /// <summary>
    /// One value of an observation (FHIR Observation.component).
    /// </summary>
    public class FhirObsComponent
    {
        public FhirCodeableConcept code { get; set; }
        public FhirQuantity valueQuantity { get; set; }
        public string valueString { get; set; }
        public List<FhirCodeableConcept> interpretation { get; set; }
        public FhirCodeableConcept dataAbsentReason { get; set; }

        /// <summary>
        /// The value as text, without the unit (the unit is shown separately); null if there is none.
        /// </summary>
        public string GetValueString()
        {
            // The quantity wins over valueString when both are set. The number is formatted with
            // the current culture, so 37.5 shows as "37,5" where the decimal mark is a comma.
            if (valueQuantity?.value != null)
            {
                return valueQuantity.value.Value.ToString();
            }
            return valueString;
        }

        /// <summary>
        /// Copies code, valueQuantity, interpretation and dataAbsentReason deeply. Null
        /// interpretation entries stay null at the same positions. valueString is shared, which is
        /// harmless because strings are immutable.
        /// </summary>
        public FhirObsComponent Clone()
        {
            FhirObsComponent comp = new FhirObsComponent()
            {
                code = code?.Clone(),
                valueString = valueString,
                dataAbsentReason = dataAbsentReason?.Clone()
            };
            if (valueQuantity != null)
            {
                comp.valueQuantity = new FhirQuantity() { value = valueQuantity.value, unit = valueQuantity.unit, system = valueQuantity.system, code = valueQuantity.code };
            }
            if (interpretation != null)
            {
                comp.interpretation = new List<FhirCodeableConcept>();
                foreach (FhirCodeableConcept cc in interpretation)
                {
                    comp.interpretation.Add(cc?.Clone());
                }
            }
            return comp;
        }
    }
}
