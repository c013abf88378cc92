/*
 * Removes one app device from a patient by sending PatientId and DeviceId as pid and aid to the
 * deleteAppDevice mutation, which answers only with success.
 */
using PeldeVan.Fhir;

namespace ZaldaTia.Queries
{
    public class DeleteAppDevice : FhirMutation, IPatientTrans
    {
        public static readonly string NAME = "deleteAppDevice";

        public string PatientId { get; set; }

        public string DeviceId { get; set; }

        public DeleteAppDevice() : base(NAME)
        {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest()
        {
            return new GraphQLRequest() {
                Query = @"mutation deleteAppDevice($pid: ID!, $aid: ID!) {
                    deleteAppDevice(patientId: $pid, appDeviceId: $aid) {
                        success
                    }
                }",
                Variables = new { pid = PatientId, aid = DeviceId }
            };
        }
    }
}
