using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PeldeVan.Fhir.Data
{
    /// <summary>
    /// A filled-in questionnaire (getQuestionnaireResponse, getPatientQuestionnaireResponses).
    /// </summary>
    public class QuestionnaireResponse
    {
        public DateTimeOffset authored { get; set; }
        public List<DisplayItem> displayItem { get; set; }

        [JsonIgnore]
        public bool IsExpanded { get; set; }
    }

    /// <summary>
    /// A question of a response and its answers as text.
    /// </summary>
    public class DisplayItem
    {
        public string questionText { get; set; }
        public string[] answerText { get; set; }
    }

    /// <summary>
    /// An entry of the patient's audit log (getPatientAuditLog).
    /// </summary>
    public class AuditEvent
    {
        public string action { get; set; }
        public DateTimeOffset recorded { get; set; }
        public string userName { get; set; }
        public string mainEntity { get; set; }
    }
}
