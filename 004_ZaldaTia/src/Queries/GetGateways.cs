/*
 * Lists the gateway devices linked to a patient. Each entry has identifiers with typed codings,
 * device names, status, manufacturer, serial and model numbers, and Bluetooth pairing. It also
 * carries the connection state, with the last seen time and the type and time of the last
 * measurements. Only PatientId is sent, and the answer maps onto a list of GatewayDevice.
 */
using System.Collections.Generic;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;
using VelriRen;

namespace ZaldaTia.Queries
{
    public class GetGateways : FhirQuery<IList<GatewayDevice>>, IPatientTrans
    {
        /// <summary>
        /// This matches the bare gateways field in the query below, which has no get prefix like
        /// the other queries here.
        /// </summary>
        public static readonly string NAME = "gateways";

        public string PatientId { get; set; }

        public GetGateways() : base(NAME)
        {
            // Takes its error text from LibStrings in VelriRen instead of HealthStrings.
            ErrorMessage = LibStrings.session_error_getdata;
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest()
        {
            return new GraphQLRequest() {
                Query = @"query gateways($pid: ID!) {
                    gateways(patientId: $pid) {
                        id
                        identifier {
                            system
                            value
                            type {
                                coding {
                                    system
                                    code
                                    display
                                }
                                text
                            }
                        }
                        deviceName {
                            name
                            type
                        }
                        status
                        manufacturer
                        serialNumber
                        modelNumber
                        isDeviceBtPaired
                        gatewayStatus {
                            connected
                            lastMeasurements {
                                type
                                time
                            }
                            lastSeen
                        }
                        gatewayHostname
                    }
                }",
                Variables = new { pid = PatientId }
            };
        }
    }
}
