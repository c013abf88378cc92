using VelriRen.Data;
using VelriRen.Log;
using VelriRen.Session;
using VelriRen.Util;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Session
{
	/// <summary>
	/// Extended session state for patient user session.
	/// </summary>
	public class PatientSession : DralavanSessionData
	{
		public PatientSession()
		{
		}


		/// <summary>
		/// The logged in patient - may only be set after trusted real world patient validation
		/// </summary>
		/// <value>The patient.</value>
		public Patient Patient { get; set; }

		/// <summary>
		/// Logged in as proxy on behalf of a patient
		/// </summary>
		/// <value><c>true</c> if on behalf of; otherwise, <c>false</c>.</value>
		public bool OnBehalfOf { get; set; }


		public int PatientCount { get; set; }


		public string AppDeviceId { get; set; }


		/// <summary>
		/// Check whether the logged in user is the patient.
		/// </summary>
		/// <returns><c>true</c>, if a patient is set and the user is that patient, <c>false</c> otherwise.</returns>
		public bool UserIsPatient()
		{
			// Without a patient set, no user counts as the patient.
			if (Patient == null) return false;
			// The match compares only the user's full name with the patient name; no id is
			// involved.
			return UserFullname == Patient.Name;
		}


		public override void LoggedOut()
		{
			base.LoggedOut();
			// Runs after the base logout, so a session saved afterwards carries no patient keys.
			Patient = null;
		}


		public override void ToDataHandle(IDataHandle data)
		{
			base.ToDataHandle(data);

			// With no patient, nothing is written, and a later FromDataHandle leaves the current
			// Patient as it is.
			if (Patient != null)
			{
				data.SetValue("patientId", Patient.PatientId);
				data.SetValue("patientName", Patient.Name);
			}
		}


		public override void FromDataHandle(IDataHandle data)
		{
			base.FromDataHandle(data);

			if (data.HasValue("patientId"))
			{
				// Only id and name come back from storage; a missing name becomes an empty string.
				Patient = new Patient()
				{
					PatientId = data.GetString("patientId"),
					Name = data.GetString("patientName", "")
				};
			}
		}
	}
}
