/*
 * Updates one app device of a patient. Unlike the other mutations it is typed
 * FhirMutation<AppDeviceMutationResponse>, and it reads back the stored device: its id, name, OS,
 * push and app settings, and five notification flags.
 */
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;
using VelriRen.App;

namespace ZaldaTia.Queries {
    public class UpdateAppDevice : FhirMutation<AppDeviceMutationResponse>, IPatientTrans {
        public static readonly string NAME = "updateAppDevice";

        public string PatientId { get; set; }
        public string AppDeviceId { get; set; }
        /// <summary>
        /// Sent as ui, declared AppDeviceUpdateInput!, so it must be set. The device itself is
        /// picked by AppDeviceId, sent separately as aid; all three variables are non-null.
        /// </summary>
        public AppDevice DeviceInput { get; set; }

        public UpdateAppDevice() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"mutation updateAppDevice($pid: ID!, $aid: ID!, $ui: AppDeviceUpdateInput!) {
                    updateAppDevice(patientId: $pid, appDeviceId: $aid, input: $ui) {
                        success
                        appDevice {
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
                    }
                }",
                Variables = new { pid = PatientId, aid = AppDeviceId, ui = DeviceInput }
            };
        }
    }
}
