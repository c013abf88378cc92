/*
 * Defines five mutations, each turning off one kind of notification for an app device of a
 * patient: measurements, deviations, messages, tasks and reminders. Each sends PatientId and
 * DeviceId as the non-null pid and aid IDs and reads back only success, so both must be set before
 * CreateRequest runs. Removing reminders needs no minute count, only the device pairing.
 */
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;
using VelriRen.App;

namespace ZaldaTia.Queries {
    public class UnsubscrMeasurement : FhirMutation, IPatientTrans {
        /// <summary>
        /// Passed to the base constructor; it equals the mutation name in the query, as in every
        /// class here.
        /// </summary>
        public static readonly string NAME = "unsubscribeFromMeasurement";

        public string PatientId { get; set; }
        /// <summary>
        /// Sent as the appDeviceId argument, the same argument name that the subscribe mutations
        /// fill.
        /// </summary>
        public string DeviceId { get; set; }

        public UnsubscrMeasurement() : base(NAME) {
            // AccessLevel 1 matches the subscribe mutations and most patient-scoped queries.
            AccessLevel = 1; 
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"mutation unsubscribeFromMeasurement($pid: ID!, $aid: ID!) {
                    unsubscribeFromMeasurement(patientId: $pid, appDeviceId: $aid) {
                        success
                    }
                }",
                Variables = new { pid = PatientId, aid = DeviceId }
            };
        }
    }


    /// <summary>
    /// Same shape as UnsubscrMeasurement, targeting unsubscribeFromDeviation.
    /// </summary>
    public class UnsubscrDeviation : FhirMutation, IPatientTrans {
        public static readonly string NAME = "unsubscribeFromDeviation";

        public string PatientId { get; set; }
        public string DeviceId { get; set; }

        public UnsubscrDeviation() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"mutation unsubscribeFromDeviation($pid: ID!, $aid: ID!) {
                    unsubscribeFromDeviation(patientId: $pid, appDeviceId: $aid) {
                        success
                    }
                }",
                Variables = new { pid = PatientId, aid = DeviceId }
            };
        }
    }


    /// <summary>
    /// Same shape as UnsubscrMeasurement, targeting unsubscribeFromMessage.
    /// </summary>
    public class UnsubscrMessage : FhirMutation, IPatientTrans {
        public static readonly string NAME = "unsubscribeFromMessage";

        public string PatientId { get; set; }
        public string DeviceId { get; set; }

        public UnsubscrMessage() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"mutation unsubscribeFromMessage($pid: ID!, $aid: ID!) {
                    unsubscribeFromMessage(patientId: $pid, appDeviceId: $aid) {
                        success
                    }
                }",
                Variables = new { pid = PatientId, aid = DeviceId }
            };
        }
    }


    /// <summary>
    /// Same shape as UnsubscrMeasurement, targeting unsubscribeFromTask.
    /// </summary>
    public class UnsubscrTask : FhirMutation, IPatientTrans {
        public static readonly string NAME = "unsubscribeFromTask";

        public string PatientId { get; set; }
        public string DeviceId { get; set; }

        public UnsubscrTask() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"mutation unsubscribeFromTask($pid: ID!, $aid: ID!) {
                    unsubscribeFromTask(patientId: $pid, appDeviceId: $aid) {
                        success
                    }
                }",
                Variables = new { pid = PatientId, aid = DeviceId }
            };
        }
    }

    /// <summary>
    /// Unlike SubscrReminders, this has no Minutes property and sends only pid and aid.
    /// </summary>
    public class UnsubscrReminders : FhirMutation, IPatientTrans {
        public static readonly string NAME = "unsubscribeFromReminders";

        public string PatientId { get; set; }
        public string DeviceId { get; set; }

        public UnsubscrReminders() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            // An unset PatientId or DeviceId is sent as null, which the ID! declarations reject
            // during GraphQL variable validation.
            return new GraphQLRequest {
                Query = @"mutation unsubscribeFromReminders($pid: ID!, $aid: ID!) {
                    unsubscribeFromReminders(patientId: $pid, appDeviceId: $aid) {
                        success
                    }
                }",
                Variables = new { pid = PatientId, aid = DeviceId }
            };
        }
    }
}
