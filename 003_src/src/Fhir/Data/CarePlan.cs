using System.Collections.Generic;
using System.Globalization;

namespace PeldeVan.Fhir.Data
{
    /// <summary>
    /// The patient's care plan (getCarePlansForPatient).
    /// </summary>
    public class CarePlan
    {
        public string status { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public List<CarePlanActivity> activity { get; set; }
        public List<FhirDocumentReference> documents { get; set; }
    }

    /// <summary>
    /// An activity of a care plan: the observations and questionnaires it asks for and when.
    /// </summary>
    public class CarePlanActivity
    {
        public List<FhirObservation> observations { get; set; }
        public CarePlanActivityDef detail { get; set; }
    }

    public class CarePlanActivityDef
    {
        public List<CarePlanQuest> questionnaires { get; set; }
        public CarePlanTiming scheduledTiming { get; set; }
    }

    public class CarePlanQuest
    {
        public string title { get; set; }
    }

    public class CarePlanTiming
    {
        public CarePlanRepeat repeat { get; set; }
    }

    /// <summary>
    /// The days (FHIR codes mon..sun) and times of day (hh:mm:ss) an activity repeats on.
    /// </summary>
    public class CarePlanRepeat
    {
        /// <summary>
        /// The codes are ordered from Sunday so that an index matches DateTimeFormatInfo.DayNames,
        /// which also starts on Sunday. Reordering the codes would shift every day name.
        /// </summary>
        private static readonly string[] DAY_CODES = { "sun", "mon", "tue", "wed", "thu", "fri", "sat" };

        public List<string> dayOfWeek { get; set; }
        public List<string> timeOfDay { get; set; }

        /// <summary>
        /// Turns the codes into day names of the current culture and keeps unknown codes as given.
        /// In English, ["mon","xyz"] gives "Monday, xyz". Matching is case-sensitive, so "Mon"
        /// stays "Mon". A null list gives "".
        /// </summary>
        public string GetDaysOfWeekString()
        {
            if (dayOfWeek == null) return "";
            List<string> days = new List<string>();
            foreach (string d in dayOfWeek)
            {
                int i = System.Array.IndexOf(DAY_CODES, d);
                days.Add(i < 0 ? d : CultureInfo.CurrentCulture.DateTimeFormat.DayNames[i]);
            }
            return string.Join(", ", days);
        }

        /// <summary>
        /// Cuts each time to hh:mm, so ["08:30:00","20:00"] gives "08:30, 20:00". Null entries join
        /// as empty text, and a null list gives "".
        /// </summary>
        public string GetTimesOfDayString()
        {
            if (timeOfDay == null) return "";
            List<string> times = new List<string>();
            foreach (string t in timeOfDay)
            {
                times.Add(t != null && t.Length > 5 ? t.Substring(0, 5) : t);
            }
            return string.Join(", ", times);
        }
    }

    /// <summary>
    /// A document of the patient or a care plan (getDocuments, CarePlan.documents).
    /// </summary>
    public class FhirDocumentReference
    {
        public List<DocumentContent> content { get; set; }
    }

    public class DocumentContent
    {
        public FhirAttachement attachment { get; set; }
    }

    public class FhirAttachement
    {
        public string title { get; set; }
        public string url { get; set; }
    }
}
