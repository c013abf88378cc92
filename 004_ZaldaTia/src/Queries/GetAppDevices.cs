/*
 * Lists the app devices registered for a patient. Only PatientId is sent. Each returned device has
 * the same fields that CreateAppDevice selects in its reply, so both results fill the same
 * AppDevice shape.
 */
using System.Collections.Generic;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries
{
    public class GetAppDevices : FhirQuery<IList<AppDevice>>, IPatientTrans
    {
        public static readonly string NAME = "getAppDevices";

        public string PatientId { get; set; }

        public GetAppDevices() : base(NAME)
        {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest()
        {
            // The result is the bare list with no success flag, which matches the IList<AppDevice>
            // result type.
            return new GraphQLRequest() {
                Query = @"query getAppDevices($pid: ID!) {
                  getAppDevices(patientId: $pid) {
                        id
                        deviceName
                        os
                        appSettings {
                            pushId
                            appName
                        }
                        notificationSettings {
                            measurement
                            deviation
                            message
                            reviewed
                            reminder
                        }
                   }
                }",
                Variables = new { pid = PatientId }
            };
        }
    }
}
