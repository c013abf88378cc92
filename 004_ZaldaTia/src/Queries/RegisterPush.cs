/*
 * Registers a push subscription as a single mutation input and reads back only success. It carries
 * no PatientId and does not implement IPatientTrans.
 */
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries {
    public class RegisterPush : FhirMutation {
        public static readonly string NAME = "registerPushSubscription";

        public PushSubscription Subscription { get; set; }

        public RegisterPush() : base(NAME) {
            AccessLevel = 1;
        }

        protected override GraphQLRequest CreateRequest() {
            // psi is declared non-null, so Subscription must be set before the request is built.
            return new GraphQLRequest {
                Query = @"mutation registerPushSubscription($psi: PushSubscriptionInput!) {
                    registerPushSubscription(pushSubscription: $psi) {
                        success
                        
                    }
                }",
                Variables = new { psi = Subscription }
            };
        }
    }
}
