/*
 * Sends an assistance request for a patient and reads back only success.
 */
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries {
    public class RequestAssistance : FhirMutation, IPatientTrans {
        public static readonly string NAME = "requestAssistance";

        public string PatientId { get; set; }
        public AssistanceRequest RequestInput { get; set; }

        public RequestAssistance() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            // Both variables are declared non-null, so PatientId and RequestInput must be set
            // before the request is built.
            return new GraphQLRequest {
                Query = @"mutation requestAssistance($pid: ID!, $ari: AssistanceRequestInput!) {
                    requestAssistance(patientId: $pid, assistanceRequestInput: $ari) {
                        success
                    }
                }",
                Variables = new { pid = PatientId, ari = RequestInput }
            };
        }
    }
}
