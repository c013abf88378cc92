using System;
using Newtonsoft.Json;

namespace PeldeVan.Fhir.Data
{
    /// <summary>
    /// A FHIR Task: what is common to the patient's tasks and the assistance requests.
    /// </summary>
    public class FhirTask
    {
        public string id { get; set; }
        public string status { get; set; }
    }

    /// <summary>
    /// A task of the patient's care plan (getPatientTasksOfTheDay, getVideoMeetingPatientTasks).
    /// </summary>
    public class Task : FhirTask
    {
        public TaskRestriction restriction { get; set; }
        public CarePlan carePlan { get; set; }
        public TaskQuestionnaire questionnaire { get; set; }
        public ObservationTemplate observation { get; set; }
        public VideoMeeting videoMeeting { get; set; }

        /// <summary>
        /// "for" is a C# keyword, so the property is named For and the attribute maps it to the
        /// JSON field.
        /// </summary>
        [JsonProperty("for")]
        public FhirReference For { get; set; }
    }

    /// <summary>
    /// When a task is to be done (Task.restriction).
    /// </summary>
    public class TaskRestriction
    {
        public FhirPeriod period { get; set; }
    }

    /// <summary>
    /// The questionnaire a task asks to fill in.
    /// </summary>
    public class TaskQuestionnaire
    {
        public string id { get; set; }
        public string title { get; set; }
    }

    /// <summary>
    /// A video meeting of a task: its appointment and the video service's room.
    /// </summary>
    public class VideoMeeting
    {
        public MeetingAppointment appointment { get; set; }
        public MeetingRoom videonor { get; set; }
    }

    public class MeetingAppointment
    {
        public string description { get; set; }
        /// <summary>
        /// Not nullable: an appointment without start reads with default(DateTimeOffset).
        /// </summary>
        public DateTimeOffset start { get; set; }
    }

    public class MeetingRoom
    {
        public string participantRoomUrl { get; set; }
    }

    /// <summary>
    /// The data layer's StringEnumConverter writes VIDEO as the string "VIDEO". Reading accepts the
    /// same name.
    /// </summary>
    public enum AssistanceRequestType
    {
        VIDEO
    }

    /// <summary>
    /// The patient's request for assistance (getAssistanceRequests; sent as AssistanceRequestInput).
    /// </summary>
    public class AssistanceRequest
    {
        public string status { get; set; }
        public AssistanceRequestType type { get; set; }
        public string reason { get; set; }
        /// <summary>
        /// proposedTime is a plain string and is passed through without parsing.
        /// </summary>
        public string proposedTime { get; set; }
        public DateTimeOffset? authoredOn { get; set; }
    }
}
