/*
 * Sends a position as one PatientPositionInput and reads back only success. No PatientId is sent
 * alongside it.
 */
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries {
    public class SetPatientPosition : FhirMutation {
        public static readonly string NAME = "setPatientPosition";

        /// <summary>
        /// Must be set before the request is built, since the position variable is declared
        /// non-null.
        /// </summary>
        public FhirPosition Position { get; set; }

        public SetPatientPosition() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            return new GraphQLRequest {
                Query = @"mutation setPatientPosition($position: PatientPositionInput!) {
                    setPatientPosition(position: $position) {
                        success
                    }
                }",
                Variables = new { position = Position }
            };
        }
    }
}
