namespace PeldeVan.Fhir.Data
{
    /// <summary>
    /// The device's push registration (GraphQL PushSubscriptionInput).
    /// </summary>
    public class PushSubscription
    {
        /// <summary>
        /// The names are serialized exactly as written, so they must keep the input's field names.
        /// </summary>
        public string deviceName { get; set; }
        public string os { get; set; }
        public string pushId { get; set; }
    }
}
