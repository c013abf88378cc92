/*
 * Posts a chat message for a patient with the createPatientCommunication mutation and reads the
 * stored message back into CommunicationResponse. PatientId and the Communication field are sent
 * as pid and communication. The reply carries success plus the saved message with its id, sent and
 * received times, status, subject, sender and text.
 */
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries
{
    public class CreateCommunication : FhirMutation<CommunicationResponse>, IPatientTrans
    {
        public static readonly string NAME = "createPatientCommunication";

        public string PatientId { get; set; }

        /// <summary>
        /// This is a public field, not a property like PatientId, and it is sent whole as the
        /// CommunicationInput variable.
        /// </summary>
        public FhirCommunication Communication;

        public CreateCommunication() : base(NAME)
        {
            ErrorMessage = HealthStrings.chat_send_error;
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest()
        {
            return new GraphQLRequest() {
                Query = @"mutation createPatientCommunication($pid: ID!, $communication: CommunicationInput!) {
                    createPatientCommunication(patientId: $pid, communication: $communication) {
                        success
                        communication {
                           id
                           sent
                           received
                           status
                           subject {
                            reference
                           }
                           sender {
                            reference
                            display
                           }
                           payload {
                            contentString
                           }
                        }
                    }
                }",
                Variables = new { pid = PatientId, communication = Communication }
            };
        }
    }

    /// <summary>
    /// Holds the mutation result, and its lower-case names match the success and communication
    /// fields selected in the query.
    /// </summary>
    public class CommunicationResponse
    {
        public bool success { get; set; }
        public FhirCommunication communication { get; set; }
    }
}
