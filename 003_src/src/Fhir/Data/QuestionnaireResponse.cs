using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace PeldeVan.Fhir.Data
{
    /// <summary>
    /// A filled-in questionnaire (getQuestionnaireResponse, getPatientQuestionnaireResponses).
    /// </summary>
    public class QuestionnaireResponse : INotifyPropertyChanged
    {
        private bool expanded;

        public DateTimeOffset authored { get; set; }
        public List<DisplayItem> displayItem { get; set; }
        public TaskQuestionnaire questionnaireObject { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The questionnaire's title and the local time of the answers, the heading of a response in a list.</summary>
        [JsonIgnore]
        public string Title => questionnaireObject?.title;
        /// <summary>
        /// The JsonIgnore properties exist only for display. Local time and current-culture format
        /// depend on the device. A missing authored shows the default date.
        /// </summary>
        [JsonIgnore]
        public string TimeString => authored.LocalDateTime.ToString();

        /// <summary>True while the answers are shown (IsContracted while not).</summary>
        [JsonIgnore]
        public bool IsExpanded
        {
            get { return expanded; }
            set
            {
                // Both notifications are needed because IsContracted derives from the same field
                // and has no setter. Without the second one, bound views keep the old state. They
                // are raised even when the value does not change.
                expanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsContracted)));
            }
        }
        [JsonIgnore]
        public bool IsContracted => !expanded;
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
