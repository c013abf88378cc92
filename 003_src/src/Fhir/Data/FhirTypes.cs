using System;

namespace PeldeVan.Fhir.Data
{
    /// <summary>
    /// A code from a terminology (FHIR Coding).
    /// </summary>
    public class FhirCoding
    {
        public string system { get; set; }
        public string code { get; set; }
        public string display { get; set; }
    }

    /// <summary>
    /// A concept given by codes and/or a text (FHIR CodeableConcept).
    /// </summary>
    public class FhirCodeableConcept
    {
        public FhirCoding[] coding { get; set; }
        public string text { get; set; }

        /// <summary>
        /// Makes a deep copy: the array and each coding are new objects, so changing the clone
        /// leaves this one intact. Null entries stay null at the same index, and a null array stays
        /// null.
        /// </summary>
        public FhirCodeableConcept Clone()
        {
            FhirCodeableConcept cc = new FhirCodeableConcept() { text = text };
            if (coding != null)
            {
                cc.coding = new FhirCoding[coding.Length];
                for (int i = 0; i < coding.Length; i++)
                {
                    if (coding[i] != null)
                    {
                        cc.coding[i] = new FhirCoding() { system = coding[i].system, code = coding[i].code, display = coding[i].display };
                    }
                }
            }
            return cc;
        }
    }

    /// <summary>
    /// A measured amount and its unit (FHIR Quantity).
    /// </summary>
    public class FhirQuantity
    {
        /// <summary>
        /// value is nullable, so a quantity with only a unit has no number. GetValueString then
        /// falls back to valueString.
        /// </summary>
        public double? value { get; set; }
        public string unit { get; set; }
        public string system { get; set; }
        public string code { get; set; }
    }

    /// <summary>
    /// An identifier of a resource (FHIR Identifier).
    /// </summary>
    public class FhirIdentifier
    {
        public string system { get; set; }
        public string value { get; set; }
        public FhirCodeableConcept type { get; set; }
    }

    /// <summary>
    /// A reference to another resource (FHIR Reference).
    /// </summary>
    public class FhirReference
    {
        public string reference { get; set; }
        public string type { get; set; }
        public string display { get; set; }
    }

    /// <summary>
    /// A text note (FHIR Annotation).
    /// </summary>
    public class FhirAnnotation
    {
        public string text { get; set; }
    }

    /// <summary>
    /// A time span (FHIR Period).
    /// </summary>
    public class FhirPeriod
    {
        /// <summary>
        /// start and end are not nullable. If one is missing from the reply, it keeps
        /// default(DateTimeOffset).
        /// </summary>
        public DateTimeOffset start { get; set; }
        public DateTimeOffset end { get; set; }
    }

    /// <summary>
    /// The patient's location (GraphQL PatientPositionInput).
    /// </summary>
    public class FhirPosition
    {
        /// <summary>
        /// These are not nullable, so 0,0 is always serialized as a real coordinate and never left
        /// out.
        /// </summary>
        public double latitude { get; set; }
        public double longitude { get; set; }
    }
}
