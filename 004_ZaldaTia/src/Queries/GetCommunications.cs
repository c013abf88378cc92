/*
 * Fetches a patient's messages within a date range. The From and To setters zero the inherited
 * Timestamp on each change. The range is formatted to day-only strings both for the log line and
 * for the request, but the two differ in the end date.
 */
using System;
using System.Collections.Generic;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries
{
    public class GetCommunications : FhirQuery<IList<FhirCommunication>>, IPatientTrans
    {
        public static readonly string NAME = "getCommunications";

        public string PatientId { get; set; }

        private DateTime _from;

        public DateTime From { 
            get { return _from; } 
            set {
                // Every assignment zeroes Timestamp, so a changed range is never paired with the
                // earlier stamp.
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

        public GetCommunications() : base(NAME)
        {
            ErrorMessage = HealthStrings.chat_get_error;
            AccessLevel = 2;
        }

        public override string LogString()
        {
            // This logs To as it was set, not the shifted day that the request sends.
            return "getCommunications from " + _from.ToString("yyyy-MM-dd") + " to " + _to.ToString("yyyy-MM-dd");
        }

        protected override GraphQLRequest CreateRequest()
        {
            // To is moved one day forward before formatting. With From and To both on day N, the
            // request goes out with N and N+1, so it covers the whole of day N rather than an
            // empty span.
            return new GraphQLRequest() {
                Query = @"query getCommunications($pid: ID!, $fromDT:dateTime, $toDT:dateTime) {
                   getCommunications(patientId: $pid, from: $fromDT, to: $toDT) {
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
                Variables = new { pid = PatientId, fromDT = _from.ToString("yyyy-MM-dd"), toDT = _to.AddDays(1.0).ToString("yyyy-MM-dd") }
            };
        }
    }
}
