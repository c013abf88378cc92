/*
 * Marks a list of communications as read for a patient in one mutation that returns only a success
 * flag.
 */
using System.Collections.Generic;
using PeldeVan.Fhir;

namespace ZaldaTia.Queries {
    public class MarkCommunicationAsRead : FhirMutation, IPatientTrans {
        public static readonly string NAME = "markCommunicationAsReadByPatient";

        public string PatientId { get; set; }
        public List<string> CommunicationIds { get; set; }

        public MarkCommunicationAsRead() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            // cids is typed [ID!]!, so neither CommunicationIds nor any id in it may be null, or
            // GraphQL variable validation rejects the request. An empty list is allowed by that
            // type.
            return new GraphQLRequest {
                Query = @"mutation markCommunicationAsReadByPatient($pid: ID!, $cids: [ID!]!) {
                    markCommunicationAsReadByPatient(patientId: $pid, communicationIds: $cids) {
                        success
                    }
                }",
                Variables = new { pid = PatientId, cids = CommunicationIds }
            };
        }
    }
}
