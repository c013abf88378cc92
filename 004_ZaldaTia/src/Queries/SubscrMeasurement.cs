/*
 * Defines five mutations, each turning on one kind of notification for an app device of a patient:
 * measurements, deviations, messages, tasks and reminders. Each sends PatientId and DeviceId as
 * the non-null pid and aid IDs and reads back only success, so both must be set before
 * CreateRequest runs. SubscrReminders also sends Minutes as the non-null Int rem.
 */
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;
using VelriRen.App;

namespace ZaldaTia.Queries {
    public class SubscrMeasurement : FhirMutation, IPatientTrans {
        /// <summary>
        /// Equals the mutation name in the query text, as the NAME constant does in each of the
        /// other four classes.
        /// </summary>
        public static readonly string NAME = "subscribeToMeasurement";

        public string PatientId { get; set; }
        /// <summary>
        /// Sent as the appDeviceId argument, the same argument name that UpdateAppDevice fills from
        /// AppDeviceId.
        /// </summary>
        public string DeviceId { get; set; }

        public SubscrMeasurement() : base(NAME) {
            AccessLevel = 1; 
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"mutation subscribeToMeasurement($pid: ID!, $aid: ID!) {
                    subscribeToMeasurement(patientId: $pid, appDeviceId: $aid) {
                        success
                    }
                }",
                Variables = new { pid = PatientId, aid = DeviceId }
            };
        }
    }


    /// <summary>
    /// Same shape as SubscrMeasurement; only the mutation field differs, subscribeToDeviation.
    /// </summary>
    public class SubscrDeviation : FhirMutation, IPatientTrans {
        public static readonly string NAME = "subscribeToDeviation";

        public string PatientId { get; set; }
        public string DeviceId { get; set; }

        public SubscrDeviation() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"mutation subscribeToDeviation($pid: ID!, $aid: ID!) {
                    subscribeToDeviation(patientId: $pid, appDeviceId: $aid) {
                        success
                    }
                }",
                Variables = new { pid = PatientId, aid = DeviceId }
            };
        }
    }


    /// <summary>
    /// Same shape as SubscrMeasurement, targeting the subscribeToMessage field.
    /// </summary>
    public class SubscrMessage : FhirMutation, IPatientTrans {
        public static readonly string NAME = "subscribeToMessage";

        public string PatientId { get; set; }
        public string DeviceId { get; set; }

        public SubscrMessage() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"mutation subscribeToMessage($pid: ID!, $aid: ID!) {
                    subscribeToMessage(patientId: $pid, appDeviceId: $aid) {
                        success
                    }
                }",
                Variables = new { pid = PatientId, aid = DeviceId }
            };
        }
    }


    /// <summary>
    /// Same shape as SubscrMeasurement, targeting the subscribeToTask field.
    /// </summary>
    public class SubscrTask : FhirMutation, IPatientTrans {
        public static readonly string NAME = "subscribeToTask";

        public string PatientId { get; set; }
        public string DeviceId { get; set; }

        public SubscrTask() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"mutation subscribeToTask($pid: ID!, $aid: ID!) {
                    subscribeToTask(patientId: $pid, appDeviceId: $aid) {
                        success
                    }
                }",
                Variables = new { pid = PatientId, aid = DeviceId }
            };
        }
    }


    /// <summary>
    /// The only subscription here with a third argument. Its unsubscribe counterpart sends no
    /// minutes.
    /// </summary>
    public class SubscrReminders : FhirMutation, IPatientTrans {
        public static readonly string NAME = "subscribeToReminders";

        public string PatientId { get; set; }
        public string DeviceId { get; set; }
        /// <summary>
        /// Sent as rem, declared Int!. As an int it defaults to 0 when never set, and that 0 is
        /// still sent because the Variables object always includes it.
        /// </summary>
        public int Minutes { get; set; }

        public SubscrReminders() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"mutation subscribeToReminders($pid: ID!, $aid: ID!, $rem: Int!) {
                    subscribeToReminders(patientId: $pid, appDeviceId: $aid, remind: $rem) {
                        success
                    }
                }",
                Variables = new { pid = PatientId, aid = DeviceId, rem = Minutes }
            };
        }
    }
}
