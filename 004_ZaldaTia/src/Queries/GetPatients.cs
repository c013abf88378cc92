/*
 * Defines the GraphQL reads the app sends to its FHIR back end. Seven of the eight classes derive
 * from FhirQuery<T> and pass a NAME constant to the base constructor. They set AccessLevel, and
 * often ErrorMessage, there, and override CreateRequest to return the query text plus a Variables
 * object. The patient-scoped classes implement IPatientTrans and expose PatientId, which is read
 * straight into Variables, so it must be set before CreateRequest runs. Date parameters are sent
 * as yyyy-MM-dd strings, and their setters reset Timestamp to 0. GetQuestionnaireJson instead
 * derives from DataQuery<string> and runs its own request in ExecuteQuery.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

using VelriRen.Session;

namespace ZaldaTia.Queries {
    // Get accessible Patients
    public class GetPatients : FhirQuery<IList<Patient>> {
        /// <summary>
        /// Passed to the base constructor; it equals the operation name in the query text.
        /// </summary>
        public static readonly string NAME = "accessiblePatients";

        public GetPatients() : base(NAME) {
            // AccessLevel 0 is the lowest value set by any query in this file. This query has no
            // PatientId and sends no variables; it lists each accessible patient's name and
            // patientId only.
            AccessLevel = 0;
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"query accessiblePatients {
                    accessiblePatients {
                        name
                        patientId
                    }
                }"
            };
        }
    }


    // Get tasks for a patient on a date
    public class GetPatientTasksOfTheDay : FhirQuery<IList<Task>>, IPatientTrans {
        public static readonly string NAME = "getPatientTasksOfTheDay";

        /// <summary>
        /// A backing field, so that the setter can reset Timestamp whenever the date changes.
        /// </summary>
        private DateTime selectedDate;

        public string PatientId { get; set; }
        public DateTime SelectedDate {
            get {
                return selectedDate;
            }

            // GetQuestionnaireJson stores the UTC ticks of the last fetch in Timestamp. Resetting
            // it to 0 here means no fetch time is recorded for the newly chosen date.
            set {
                selectedDate = value;
                Timestamp = 0L;
            }
        }

        public GetPatientTasksOfTheDay() : base(NAME) {
            ErrorMessage = HealthStrings.careplan_tasks_error;
            AccessLevel = 1;
        }

        /// <summary>
        /// Formats the date without its time, in the same pattern as the dat variable, so log lines
        /// show the same day the server was asked for.
        /// </summary>
        public override string LogString() { return "getPatientTasksOfTheDay for date " + selectedDate.ToString("yyyy-MM-dd"); }

        /// <summary>
        /// One round trip fetches each task's period, output references, care plan, questionnaire,
        /// observation codes with component units and absence reasons, and video meeting details.
        /// Only the date part of SelectedDate is sent, so any time on the same day produces the
        /// same dat string.
        /// </summary>
        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"query getPatientTasksOfTheDay($pid: ID!, $dat:dateTime!) {
                  getPatientTasksOfTheDay(patientId: $pid, date: $dat) {
                    id
                    status
                    description
                    intent
                    priority
                    restriction {
                        period {
                            start
                            end
                        }
                    }
                    output {
                        type {
                            text
                        }
                        valueReference {
                            reference
                            type
                        }
                    }
                    carePlan {
                        id
                        title
                    }
                    questionnaire {
                      id
                      title
                    }
                    observation {
                        id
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
                        component {
                            code {
                                coding {
                                    system
                                    code
                                    display
                                }
                                text
                            }
                            valueQuantity {
                                unit
                            }
                            dataAbsentReason {
                                text
                            }
                        }
                        manual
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
                }",
                Variables = new { pid = PatientId, dat = SelectedDate.ToString("yyyy-MM-dd") }
            };
        }
    }


    /// <summary>
    /// Reads the provider's videoMeetings and axisCameras feature switches for the patient. It
    /// returns a single HealthProviderSettings rather than a list and, unlike the task and
    /// questionnaire queries, sets no ErrorMessage.
    /// </summary>
    public class GetProviderSettings : FhirQuery<HealthProviderSettings>, IPatientTrans {
        public static readonly string NAME = "healthProviderSettings";

        public string PatientId { get; set; }

        public GetProviderSettings() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"query healthProviderSettings($pid: ID!) {
                  healthProviderSettings(patientId: $pid) {
                        features {
                            videoMeetings
                            axisCameras
                        }
                   }
                }",
                Variables = new { pid = PatientId }
            };
        }
    }


    // Get questionnaire json by ID, (The JSON is a string in questionnaire/Questionnaire/item with a type:display)
    public class GetQuestionnaireJson : DataQuery<string>, IPatientTrans {
        /// <summary>
        /// Kept as a static string because ExecuteQuery builds its own GraphQLRequest instead of
        /// overriding CreateRequest.
        /// </summary>
        private static readonly string QUERY_STR = 
            @"query getQuestionnaireByID($pid: ID!, $qid:ID!) {
          getQuestionnaireByID(patientId: $pid, questionnaireId: $qid) {
            title
            json
          }
        }";

        public string PatientId { get; set; }
        /// <summary>
        /// Sent as qid. Both qid and pid are declared as non-null IDs, so GraphQL variable
        /// validation rejects the request if either property is null.
        /// </summary>
        public string Qid { get; set; }

        public GetQuestionnaireJson() : base("getQuestionnaireByID") {
            ErrorMessage = HealthStrings.question_get_error;
            AccessLevel = 1;
        }

        /// <summary>
        /// Runs the request directly. The manager is cast to FhirDataLayer, which throws
        /// InvalidCastException for any other type, and ExecRequest receives the token from
        /// tokenSource. Timestamp is stamped with the current UTC ticks whether the response
        /// carried data, an error, or both.
        /// </summary>
        protected override async System.Threading.Tasks.Task<VelriRen.Log.LogEvent> ExecuteQuery(VelriRen.Log.Logger log) {
            // GraphQL requires OperationName to match an operation in the document, so DataName
            // has to equal getQuestionnaireByID as named in QUERY_STR.
            GraphQLRequest req = new GraphQLRequest {
                Query = QUERY_STR,
                OperationName = DataName,
                Variables = new { pid = PatientId, qid = Qid }
            };                
            GraphQLResponse r = await ((FhirDataLayer) manager).ExecRequest(req, tokenSource.Token);    // NB Await
            VelriRen.Log.LogEvent e = r.Error;
            Timestamp = DateTime.UtcNow.Ticks;
            // Cleared before the response is read, so a fetch that returns no data leaves Data
            // null rather than holding the previous questionnaire's JSON.
            Data = null;
            if (r.Data != null) {
                log.Debug("Query $ completed successfully", DataName);
                // Only the json string is kept, read from the getQuestionnaireByID object. A
                // response that carries an error alongside data still stores the data, and the
                // error event is what gets returned.
                Data = r.Data["getQuestionnaireByID"].Value<string>("json");
                if (e == null)
                    e = new VelriRen.Log.LogEvent(null, null, "Data retrieved OK");
            }

            // e is still null here only when there was neither an error nor data, so ExecuteQuery
            // never returns a null event.
            if (e == null)
                e = new VelriRen.Log.LogEvent(null, null, "No data");

            // Any path that reaches this line notifies the listener, with Data null when nothing
            // was read.
            if (queryListener != null) queryListener.OnQueryData(DataName, Data);
            return e;
        }
    }


    // Get QuestionnaireResponse by ID 
    public class GetQuestionnaireResponseByID : FhirQuery<QuestionnaireResponse>, IPatientTrans {
        public static readonly string NAME = "getQuestionnaireResponse";

        public string PatientId { get; set; }
        public string Id { get; set; }

        public GetQuestionnaireResponseByID() : base(NAME) {
            // This is the only query in the file that sets Cacheable, and it sets it to 0. It is
            // keyed by the Id of one response rather than by a date range.
            Cacheable = 0;
            ErrorMessage = HealthStrings.history_question_geterr;
            AccessLevel = 2;
        }

        protected override GraphQLRequest CreateRequest() {
            // Selects the same fields as GetQuestionnaireResponses but for a single response:
            // display items with question and answer text, plus the questionnaire with its care
            // plan title and the patient's name.
            return new GraphQLRequest {
                Query = @"query getQuestionnaireResponse($pid: ID!, $idd:ID!) {
                    getQuestionnaireResponse(patientId: $pid, questionnaireResponseId: $idd) {
                        id
                        authored
                        source {
                            reference
                        }
                        displayItem {
                            linkId
                            type
                            questionText
                            answerText
                        }
                        questionnaireObject {
                            id
                            title
                            carePlanObject {
                                title
                            }
                            patientObject {
                                name {
                                    given
                                    family
                                }
                            }
                        }
                    }
                }",
                Variables = new { pid = PatientId, idd = Id }
            };
        }
    }


    // Get answers recorded in the period from for a patient 
    public class GetQuestionnaireResponses : FhirQuery<IList<QuestionnaireResponse>>, IPatientTrans {
        public static readonly string NAME = "getPatientQuestionnaireResponses";
        /// <summary>
        /// Backing fields let the From and To setters reset Timestamp, in the same way SelectedDate
        /// does in GetPatientTasksOfTheDay.
        /// </summary>
        private DateTime from;
        private DateTime to;

        public string PatientId { get; set; }
        public DateTime From {
            get {
                return from;
            }

            set {
                from = value;
                Timestamp = 0L;
            }
        }
        public DateTime To {
            get {
                return to;
            }

            set {
                to = value;
                Timestamp = 0L;
            }
        }

        public GetQuestionnaireResponses() : base(NAME) {
            ErrorMessage = HealthStrings.history_question_geterr;
            AccessLevel = 2;
        }

        public override string LogString() { return "getPatientQuestionnaireResponses from " + from.ToString("yyyy-MM-dd") + " to " + to.ToString("yyyy-MM-dd"); }

        protected override GraphQLRequest CreateRequest() {
            // The yyyy-MM-dd format drops the time, so a To at any hour of a day is sent as the
            // following date, while From is sent as its own date. With From and To on the same
            // day, the range sent spans one day. If To falls on the last day DateTime can hold,
            // adding a day throws ArgumentOutOfRangeException.
            DateTime toAdj = To + TimeSpan.FromDays(1);         // Makes To inclusive

            return new GraphQLRequest {
                Query = @"query getPatientQuestionnaireResponses($pid: ID!, $fromDT:dateTime!, $toDT:dateTime!) {
                    getPatientQuestionnaireResponses(patientId: $pid, from: $fromDT, to: $toDT) {
                        id
                        authored
                        source {
                            reference
                        }
                        displayItem {
                            linkId
                            type
                            questionText
                            answerText
                        }
                        questionnaireObject {
                            id
                            title
                            carePlanObject {
                                title
                            }
                            patientObject {
                                name {
                                    given
                                    family
                                }
                            }
                        }
                    }
                }",
                Variables = new { pid = PatientId, fromDT = From.ToString("yyyy-MM-dd"), toDT = toAdj.ToString("yyyy-MM-dd") }
            };
        }
    }


    /// <summary>
    /// Sends only PatientId. No range or count is passed, so which communications count as recent
    /// is not decided here. Each result carries sent and received times, the text payload and the
    /// sender.
    /// </summary>
    public class GetRecentCommunications : FhirQuery<IList<FhirCommunication>>, IPatientTrans {
        public static readonly string NAME = "getRecentCommunications";

        public string PatientId { get; set; }

        public GetRecentCommunications() : base(NAME) {
            ErrorMessage = HealthStrings.chat_get_error;
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"query getRecentCommunications($pid: ID!) {
                   getRecentCommunications(patientId: $pid) {
                       id
                       subject {
                           reference
                       }
                       sent
                       received
                       payload {
                           contentString
                       }
                       sender {
                           reference
                           display
                       }
                   }
                }",
                Variables = new { pid = PatientId }
            };
        }
    }


    // Get tasks for a patient in a datetime range - those including a videomeeting
    public class GetVideoMeetingPatientTasks : FhirQuery<IList<Task>>, IPatientTrans {
        public static readonly string NAME = "getVideoMeetingPatientTasks";
        private DateTime from;
        private DateTime to;


        public string PatientId { get; set; }
        public DateTime From {
            get {
                return from;
            }

            set {
                from = value;
                Timestamp = 0L;
            }
        }
        public DateTime To {
            get {
                return to;
            }

            set {
                to = value;
                Timestamp = 0L;
            }
        }

        public GetVideoMeetingPatientTasks() : base(NAME) {
            AccessLevel = 1;
        }

        public override string LogString() { return "getVideoMeetingPatientTasks from " + from.ToString("yyyy-MM-dd") + " to " + to.ToString("yyyy-MM-dd"); }

        /// <summary>
        /// Unlike GetQuestionnaireResponses, To is sent unchanged as startAtMost, and From is sent
        /// as startAtLeast. Both dateTime variables are declared nullable, but this request always
        /// fills them. The selection is the task shape of GetPatientTasksOfTheDay without the
        /// questionnaire and observation fields.
        /// </summary>
        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"query getVideoMeetingPatientTasks($pid: ID!, $fromDT:dateTime, $toDT:dateTime) {
                  getVideoMeetingPatientTasks(patientId: $pid, startAtLeast: $fromDT, startAtMost: $toDT) {
                    id
                    status
                    description
                    intent
                    priority
                    restriction {
                        period {
                            start
                            end
                        }
                    }
                    output {
                        type {
                            text
                        }
                        valueReference {
                            reference
                            type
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
                }",
                Variables = new { pid = PatientId, fromDT = From.ToString("yyyy-MM-dd"), toDT = To.ToString("yyyy-MM-dd") }
            };
        }
    }
}
