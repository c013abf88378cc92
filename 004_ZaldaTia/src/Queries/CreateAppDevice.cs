/*
 * Registers an app device for a patient through the createAppDevice mutation, with
 * AppDeviceMutationResponse as the result type. PatientId and DeviceInput are sent as pid and ci.
 * The reply selects the stored device with its id, name, OS, app settings and notification flags,
 * which are the same fields GetAppDevices reads.
 */
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries
{
    public class CreateAppDevice : FhirMutation<AppDeviceMutationResponse>, IPatientTrans
    {
        public static readonly string NAME = "createAppDevice";

        public string PatientId { get; set; }

        public AppDevice DeviceInput { get; set; }

        public CreateAppDevice() : base(NAME)
        {
            // Uses level 2, while AppDeviceMeasurement and DeleteAppDevice use 1.
            AccessLevel = 2;
        }

        protected override GraphQLRequest CreateRequest()
        {
            // DeviceInput is sent as the whole AppDeviceCreateInput variable, so its properties
            // are what the server receives as the new device.
            return new GraphQLRequest() {
                Query = @"mutation createAppDevice($pid: ID!, $ci: AppDeviceCreateInput!) {
                    createAppDevice(patientId: $pid, input: $ci) {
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
                Variables = new { pid = PatientId, ci = DeviceInput }
            };
        }
    }
}
