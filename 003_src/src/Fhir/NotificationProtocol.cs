namespace PeldeVan.Fhir
{
    /// <summary>
    /// The keys of a push notification's data and the categories of its alarm types.
    /// </summary>
    public static class NotificationProtocol
    {
        public const string KEY_ICON = "icon";
        public const string KEY_TITLE = "title";
        public const string KEY_BODY = "body";
        public const string KEY_TYPE = "type";
        public const string KEY_PROVIDER = "healthProvider";
        public const string KEY_USERID = "userId";
        public const string KEY_RESOURCE = "resource";

        /// <summary>
        /// Values of the KEY_TYPE entry, one per alarm category; they must match the sender's
        /// strings exactly.
        /// </summary>
        public const string TYPE_ALARM_LOW = "alarmLow";
        public const string TYPE_ALARM_MED = "alarmMedium";
        public const string TYPE_ALARM_HI = "alarmHigh";
    }
}
