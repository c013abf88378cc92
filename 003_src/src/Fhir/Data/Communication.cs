using System;
using System.Collections.Generic;

namespace PeldeVan.Fhir.Data
{
    /// <summary>
    /// A message between the patient and the care personnel (getCommunications; sent as CommunicationInput).
    /// </summary>
    public class FhirCommunication
    {
        public string id { get; set; }
        /// <summary>
        /// sent and received are nullable, so a message that was not yet received reads with
        /// received as null rather than a default date.
        /// </summary>
        public DateTimeOffset? sent { get; set; }
        public DateTimeOffset? received { get; set; }

        /// <summary>
        /// Not requested from the API: the chat list marks its items with it.
        /// </summary>
        public string status { get; set; }
        public FhirReference subject { get; set; }
        public FhirReference sender { get; set; }
        public List<CommunicationPayload> payload { get; set; }
    }

    public class CommunicationPayload
    {
        public string contentString { get; set; }
    }
}
