/*
 * Reads a patient's audit log within a date range, where each entry gives an action, its record
 * time, a user name and the main entity. The From and To setters zero the inherited Timestamp on
 * each change, as in the other ranged queries.
 */
using System;
using System.Collections.Generic;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries
{
    public class GetPatientAuditLog : FhirQuery<IList<AuditEvent>>, IPatientTrans
    {
        public static readonly string NAME = "getPatientAuditLog";

        public string PatientId { get; set; }

        private DateTime _from;

        public DateTime From { 
            get { return _from; } 
            set {
                _from = value; Timestamp = 0;
            }
        }

        private DateTime _to;

        public DateTime To {
            get { return _to; }
            set {
                _to = value; Timestamp = 0;
            }
        }

        public GetPatientAuditLog() : base(NAME)
        {
            ErrorMessage = HealthStrings.history_audit_error;
            // Uses level 1, while the other ranged history queries here use 2.
            AccessLevel = 1;
        }

        public override string LogString()
        {
            return "getPatientAuditLog from " + _from.ToString("yyyy-MM-dd") + " to " + _to.ToString("yyyy-MM-dd");
        }

        protected override GraphQLRequest CreateRequest()
        {
            // To is moved one day ahead, as in GetCommunications. With From and To on the same day
            // N, the request sends N and N+1, while LogString shows N for both.
            return new GraphQLRequest() {
                Query = @"query getPatientAuditLog($pid: ID!, $from: dateTime, $to: dateTime) {
                    getPatientAuditLog(patientId: $pid, from: $from, to: $to) {
                        action
                        recorded
                        userName
                        mainEntity
                    }
                }",
                Variables = new { pid = PatientId, from = _from.ToString("yyyy-MM-dd"), to = _to.AddDays(1.0).ToString("yyyy-MM-dd") }
            };
        }
    }
}
