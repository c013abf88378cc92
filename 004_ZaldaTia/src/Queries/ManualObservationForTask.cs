/*
 * Sends a manually entered observation for one task of a patient. The mutation returns a success
 * flag and any input-validation errors, each with a path and message.
 */
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;
using VelriRen.App;

namespace ZaldaTia.Queries {
    public class ManualObservationForTask : FhirMutation, IPatientTrans {
        public static readonly string NAME = "manualObservationForTask";

        public string PatientId { get; set; }
        public string TaskId { get; set; }
        public ObservationTemplate Observation { get; set; }

        public ManualObservationForTask() : base(NAME) {
            // ErrorMessage is set to null explicitly, whereas several queries assign a string
            // resource.
            ErrorMessage = null;
            AccessLevel = 1;
        }

        public override string LogString() { return DataName; }

        protected override GraphQLRequest CreateRequest() {
            // obs is declared as a nullable ObservationInput, so Observation may be left null
            // without failing variable validation. pid and id are non-null IDs.
            return new GraphQLRequest {
                Query = @"mutation manualObservationForTask($pid: ID!, $id: ID!, $obs: ObservationInput) {
                  manualObservationForTask(patientId: $pid, taskId: $id, observation: $obs) {
                    success
                    inputValidation {
                      errors {
                        path
                        message
                      }
                      message
                    }
                  }
                }",
                Variables = new { pid = PatientId, id = TaskId, obs = Observation }
            };
        }
    }
}
