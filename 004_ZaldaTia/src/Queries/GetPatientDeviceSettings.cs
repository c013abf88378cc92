/*
 * Sends a device settings object and reads the stored volume and video flag back in the same
 * PatientDeviceSettings shape. It has no PatientId and does not implement IPatientTrans, unlike
 * the other queries here.
 */
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries
{
    public class PatientDeviceSettings
    {
        public int volume { get; set; }
        /// <summary>
        /// This is nullable, so an unset video flag stays null instead of false; volume has no
        /// unset state and defaults to 0.
        /// </summary>
        public bool? video { get; set; }
    }

    public class GetPatientDeviceSettings : FhirQuery<PatientDeviceSettings>
    {
        public static readonly string NAME = "getPatientDeviceSettings";

        public PatientDeviceSettings Input { get; set; }

        public GetPatientDeviceSettings() : base(NAME)
        {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest()
        {
            return new GraphQLRequest() {
                Query = @"query getPatientDeviceSettings($inp: PatientDeviceSettings!) {
                    getPatientDeviceSettings(settings: $inp) {
                        volume
                        video
                    }
                }",
                Variables = new { inp = Input }
            };
        }
    }
}
