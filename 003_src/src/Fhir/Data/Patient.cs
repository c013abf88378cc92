namespace PeldeVan.Fhir.Data
{
    /// <summary>
    /// A patient the user may act for (accessiblePatients { name patientId }).
    /// </summary>
    public class Patient
    {
        /// <summary>
        /// Newtonsoft matches JSON names to properties case-insensitively when reading, so
        /// patientId and name fill these PascalCase properties.
        /// </summary>
        public string PatientId { get; set; }
        public string Name { get; set; }
    }
}
