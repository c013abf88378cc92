/*
 * Reads every care plan of a patient in one query. Each plan comes with its status, title,
 * description and period, each activity's observation codes, questionnaire titles and weekly
 * schedule, and its attached documents. Only PatientId is sent, and the answer maps onto a list of
 * CarePlan.
 */
using System.Collections.Generic;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries
{
    public class GetCarePlansForPatient : FhirQuery<IList<CarePlan>>, IPatientTrans
    {
        public static readonly string NAME = "getCarePlansForPatient";

        public string PatientId { get; set; }

        public GetCarePlansForPatient() : base(NAME)
        {
            ErrorMessage = HealthStrings.careplan_get_error;
            // Uses level 2, as the other patient history reads here do, while the device and
            // gateway reads use 1.
            AccessLevel = 2;
        }

        protected override GraphQLRequest CreateRequest()
        {
            // Each activity's schedule comes only from the dayOfWeek and timeOfDay of its repeat
            // rule. Documents bring attachment metadata with a url, size and hash but not the file
            // content itself. Observation codes come back as coding system, code and display, plus
            // a free text.
            return new GraphQLRequest() {
                Query = @"query getCarePlansForPatient($pid: ID!) {
                  getCarePlansForPatient(patientId: $pid) {
                    id
                    status
                    subject {
                        reference
                    }
                    title
                    description
                    period {
                        start
                        end
                    }
                    activity {
                        observations {
                            identifier {
                                value
                            }
                            code {
                                coding {
                                    system
                                    code
                                    display
                                }
                                text
                            }
                        }
                        detail {
                            status
                            questionnaires {
                                title
                            } 
                            scheduledTiming {
                                repeat {
                                    dayOfWeek
                                    timeOfDay
                                }
                            }
                        }
                    }
                    documents {
                        id
                        content {
                            attachment {
                                contentType
                                url
                                size
                                hash
                                title
                                creation
                            }
                        }
                    }
                  }
                }",
                Variables = new { pid = PatientId }
            };
        }
    }
}
