/*
 * Fetches a patient's assistance requests of one type within a date range. Each request comes with
 * its resulting task, that task's care plan, and its video meeting and appointment. RequestType,
 * From and To are backed by private fields, and their setters also zero the inherited Timestamp,
 * so every change of filter resets it; PatientId has no such setter. CreateRequest and LogString
 * read these fields directly and cut both dates to day precision.
 */
using System;
using System.Collections.Generic;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries
{
    /// <summary>
    /// Get assistance requests for patient.
    /// </summary>
    public class GetAssistanceRequests : FhirQuery<IList<AssistanceRequest>>, IPatientTrans
    {
        public static readonly string NAME = "getAssistanceRequests";

        public string PatientId { get; set; }

        private AssistanceRequestType type;

        /// <summary>
        /// Any assignment zeroes Timestamp, even one that sets the same type again.
        /// </summary>
        public AssistanceRequestType RequestType { 
            get { return type; } 
            set { 
                type = value; Timestamp = 0;
            } 
        }

        private DateTime from;

        public DateTime From { 
            get { return from; } 
            set {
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
        
        public GetAssistanceRequests() : base(NAME)
        {
            AccessLevel = 1;
        }

        public override string LogString()
        {
            // The request type is not included in this log line.
            return "getAssistanceRequests from " + from.ToString("yyyy-MM-dd") + " to " + to.ToString("yyyy-MM-dd");
        }

        protected override GraphQLRequest CreateRequest()
        {
            // Both dates go out as yyyy-MM-dd, so the time of day is dropped: a To at 18:30 is
            // sent as just that day. An unset From or To goes out as the year-1 minimum date. To
            // is sent as given, without the extra day that GetCommunications and
            // GetPatientAuditLog add.
            return new GraphQLRequest() {
                Query = @"query getAssistanceRequests($pid: ID!, $typ: AssistanceRequestType, $fromDT:dateTime, $toDT:dateTime) {
                    getAssistanceRequests(patientId: $pid, type: $typ, from: $fromDT, to: $toDT) {
                        status
                        type
                        priority
                        reason
                        proposedTime
                        authoredOn
                        outputTask {
                            id
                            status
                            description
                            priority
                            restriction {
                                period {
                                    start
                                    end
                                }
                            }
                            carePlan {
                                id
                                title
                            }
                            videoMeeting {
                                id
                                appointment {
                                    id
                                    status
                                    description
                                    start
                                    end
                                }
                                videonor {
                                    meetingId
                                    participantRoomUrl
                                    startDate
                                    endDate
                                }
                            }
                        }
                    }
                }",
                Variables = new { pid = PatientId, typ = type, fromDT = from.ToString("yyyy-MM-dd"), toDT = to.ToString("yyyy-MM-dd") }
            };
        }
    }
}
