/*
 * Sends one device measurement for a patient's task as a GraphQL mutation. The caller fills
 * PatientId, TaskId, Observation and Device, and CreateRequest puts them as they are into the pid,
 * id, obs and dev variables. The reply selects only success and the input validation messages, so
 * no measurement data comes back.
 */
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries
{
    public class AppDeviceMeasurement : FhirMutation, IPatientTrans
    {
        public static readonly string NAME = "appDeviceMeasurementForTask";

        public string PatientId { get; set; }

        public string TaskId { get; set; }

        public ObservationTemplate Observation { get; set; }

        public MeasurementDeviceInput Device { get; set; }

        public AppDeviceMeasurement() : base(NAME)
        {
            // ErrorMessage is set to null here, while several other queries and mutations assign a
            // HealthStrings text.
            ErrorMessage = null;
            AccessLevel = 1;
        }

        /// <summary>
        /// Only DataName is logged, so no patient, task or measurement values reach the log.
        /// </summary>
        public override string LogString()
        {
            return DataName;
        }

        protected override GraphQLRequest CreateRequest()
        {
            return new GraphQLRequest() {
                Query = @"mutation appDeviceMeasurementForTask($pid: ID!, $id: ID!, $obs: ObservationInput!, $dev: appDeviceMeasurementDeviceInput!) {
                  appDeviceMeasurementForTask(patientId: $pid, taskId: $id, observation: $obs, device: $dev) {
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
                Variables = new { pid = PatientId, id = TaskId, obs = Observation, dev = Device }
            };
        }
    }
}
