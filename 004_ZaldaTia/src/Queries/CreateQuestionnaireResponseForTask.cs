/*
 * Submits a filled questionnaire for a patient's task. The answers arrive as raw JSON text in
 * ResponseJson and are parsed only when CreateRequest runs. Because of that parsing, they go out
 * as a nested QuestionnaireResponseInput object rather than as one quoted string. The reply holds
 * success and validation messages.
 */
using Newtonsoft.Json;
using PeldeVan.Fhir;

namespace ZaldaTia.Queries
{
    public class CreateQuestionnaireResponseForTask : FhirMutation, IPatientTrans
    {
        public static readonly string NAME = "createQuestionnaireResponseForTask";

        public string PatientId { get; set; }

        public string TaskId { get; set; }

        public string ResponseJson { get; set; }

        public CreateQuestionnaireResponseForTask() : base(NAME)
        {
            ErrorMessage = null;
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest()
        {
            // Text that is not valid JSON makes JsonConvert.DeserializeObject throw while the
            // request is being built, so no request is created.
            return new GraphQLRequest() {
                Query = @"mutation createQuestionnaireResponseForTask($pid: ID!, $id: ID!, $qr: QuestionnaireResponseInput!) {
                  createQuestionnaireResponseForTask(patientId: $pid, taskId: $id, createInput: $qr) {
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
                Variables = new { pid = PatientId, id = TaskId, qr = JsonConvert.DeserializeObject(ResponseJson) }
            };
        }
    }
}
