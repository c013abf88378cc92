/*
 * Loads a single measured observation of a patient by its id. The result includes its time, its
 * code, and each component's code, interpretation and quantity value with unit. PatientId and Id
 * are sent as pid and idd, and the answer maps onto one FhirObservation.
 */
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries
{
    public class GetConcreteObservationById : FhirQuery<FhirObservation>, IPatientTrans
    {
        public static readonly string NAME = "getConcreteObservationById";

        public string PatientId { get; set; }

        public string Id { get; set; }

        public GetConcreteObservationById() : base(NAME)
        {
            // This is the only query here that sets Cacheable, to 0; the others keep the inherited
            // value.
            Cacheable = 0;
            // Shares the history observation error text with GetConcreteObservations.
            ErrorMessage = HealthStrings.history_obs_geterr;
            AccessLevel = 2;
        }

        protected override GraphQLRequest CreateRequest()
        {
            // Unlike GetConcreteObservations, this query does not select the identifier value, so
            // observations loaded here come without it.
            return new GraphQLRequest() {
                Query = @"query getConcreteObservationById($pid: ID!, $idd:ID!) {
                    getConcreteObservationById(patientId: $pid, concreteObservationId: $idd) {
                        id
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
                Variables = new { pid = PatientId, idd = Id }
            };
        }
    }
}
