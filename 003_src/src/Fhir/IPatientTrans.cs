namespace PeldeVan.Fhir
{
    /// <summary>
    /// A query or mutation about one patient: the data layer sets the session's patient on it.
    /// </summary>
    public interface IPatientTrans
    {
        /// <summary>
        /// Settable so the data layer can overwrite it with the session's patient before the
        /// request goes out.
        /// </summary>
        string PatientId { get; set; }
    }
}
