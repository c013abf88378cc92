/*
 * Defines the data shapes and GraphQL operations for assistance requests. GetAssistanceRequest
 * fetches the active request. RequestAssistance is a mutation that creates a request from a type
 * and a priority, and it returns an AssistanceRequestResponse carrying the resulting task. Both
 * operations select the same task fields, so both results fill the same AssistanceRequest shape.
 * The lowercase property names match the GraphQL field names.
 */
using System;
using System.Collections.Generic;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Alarm
{
    public class VideoMeeting
    {
        public string status { get; set; }
        public string meetingId { get; set; }
        public string roomUrl { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
    }

    public class AppAlarm
    {
        FhirPosition position { get; set; }
    }


    public class AssistanceInput
    {
        public FhirCodeableConcept type { get; set; }
        public VideoMeeting videoMeeting { get; set; }
        public string timestamp { get; set; }
    }



    public class AssistanceRequest : FhirTask
    {
        public IList<AssistanceInput> input { get; set; }

        /// <summary>
        /// Returns the video meeting of the first input that has one. Returns null when the input
        /// list is null or empty, or when no input has a meeting.
        /// </summary>
        public VideoMeeting GetVideoMeeting()
        {
            if (input == null) return null;
            foreach (AssistanceInput inp in input)
            {
                if (inp.videoMeeting != null) return inp.videoMeeting;
            }
            return null;
        }

        /// <summary>
        /// Scans the inputs for a type text equal to the alarm-button code. Inputs with no type
        /// simply don't match, and a null input list gives false.
        /// </summary>
        public bool HasAlarm()
        {
            if (input == null) return false;
            foreach (AssistanceInput inp in input)
            {
                if (inp.type?.text == "PASIENTAPP_ALARM_BUTTON") return true;
            }
            return false;
        }
    }


    public class AssistanceRequestResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public AssistanceRequest task { get; set; }
    }


    public class GetAssistanceRequest : FhirQuery<AssistanceRequest>
    {
        /// <summary>
        /// The controller compares against this name in OnTransactionStatus to tell poll reports
        /// apart from mutation reports.
        /// </summary>
        public static readonly string NAME = "getActiveAssistanceRequest";
        public GetAssistanceRequest() : base(NAME)
        {
            AccessLevel = 1;
        }
        protected override GraphQLRequest CreateRequest()
        {
            GraphQLRequest req = new GraphQLRequest();
            // The selected fields must stay in line with AssistanceRequest, AssistanceInput and
            // VideoMeeting, and with the task selection in RequestAssistance.
            req.Query = @"query getActiveAssistanceRequest {
                  getActiveAssistanceRequest {
                       id
                       status
                       intent
                       priority
                       description
                       input {
                           type {
                               text
                           }
                           videoMeeting {
                               status
                               meetingId
                               roomUrl
                               startDate
                               endDate
                           }
                       }
                       note {
                           authorString
                           time
                           text
                       }
                   }
                }";
            return req;
        }
    }



    public class RequestAssistance : FhirMutation<AssistanceRequestResponse>
    {
        public static readonly string NAME = "requestAssistance";
        public string Type { get; set; }
        public string Priority { get; set; }

        public RequestAssistance() : base(NAME)
        {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest()
        {
            GraphQLRequest req = new GraphQLRequest();
			// Both variables are declared non-null with "!", so Type and Priority must be set
			// before the mutation runs. The controller sets "alarmButton" and "asap".
			req.Query = @"mutation requestAssistance($tp: AssistanceRequestType!, $pri: AssistanceRequestPriority!) {
                    requestAssistance(type: $tp, priority: $pri) {
                        success
                        message
                        task {
                           id
                           status
                           intent
                           priority
                           description
                           input {
                               type {
                                   text
                               }
                               videoMeeting {
                                   status
                                   meetingId
                                   roomUrl
                                   startDate
                                   endDate
                               }
                           }
                           note {
                               authorString
                               time
                               text
                           }
                        }
                    }
                }";
            // The anonymous property names tp and pri must match the $tp and $pri variables in the
            // query text.
            req.Variables = new { tp = Type, pri = Priority };
            return req;
        }
    }
}
