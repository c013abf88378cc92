/*
 * Lists a patient's measured observations within a date range. Each observation has its
 * identifier, time, code, and components holding a code, an interpretation and a quantity value
 * with unit. The From and To setters zero the inherited Timestamp on change. Both dates are
 * formatted as yyyy-MM-dd for the log line and for the request alike.
 */
using System;
using System.Collections.Generic;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries
{
    public class GetConcreteObservations : FhirQuery<IList<FhirObservation>>, IPatientTrans
    {
        public static readonly string NAME = "getConcreteObservations";

        public string PatientId { get; set; }

        private DateTime from;

        public DateTime From { 
            get { return from; } 
            set {
                // Every assignment zeroes Timestamp, even when the new date equals the old one.
                from = value; Timestamp = 0;
            }
        }

        private DateTime to;

        public DateTime To {
            get { return to; }
            set {
                to = value; Timestamp = 0;
            }
        }

        public GetConcreteObservations() : base(NAME)
        {
            ErrorMessage = HealthStrings.history_obs_geterr;
            AccessLevel = 2;
        }

        public override string LogString()
        {
            // Here the log shows exactly the dates that are sent, since To is not shifted.
            return "getConcreteObservations from " + from.ToString("yyyy-MM-dd") + " to " + to.ToString("yyyy-MM-dd");
        }

        protected override GraphQLRequest CreateRequest()
        {
            // Both dates are declared required (dateTime!), so both are always sent, and To goes
            // out unchanged. With From and To on the same day N, both variables are N.
            // GetCommunications and GetPatientAuditLog send N+1 for To instead.
            return new GraphQLRequest() {
                Query = @"query getConcreteObservations($pid: ID!, $fromDT:dateTime!, $toDT:dateTime!) {
                    getConcreteObservations(patientId: $pid, from: $fromDT, to: $toDT) {
                        id
                        identifier {
                            value
                        }
                        effectiveDateTime
                        code {
                            coding {
                                system
                                code
                                display
                            }
                            text
                        }
                        component {
                            interpretation {
                                coding {
                                    system
                                    code
                                    display
                                }
                                text
                            }
                            code {
                                coding {
                                    system
                                    code
                                    display
                                }
                                text
                            }
                            valueQuantity {
                                value
                                unit 
                            }
                        }
                    }
                }",
                Variables = new { pid = PatientId, fromDT = from.ToString("yyyy-MM-dd"), toDT = to.ToString("yyyy-MM-dd") }
            };
        }
    }
}
