/*
 * Lists all document references of a patient, each with its subject, related context references
 * and attachment metadata; only PatientId is sent.
 */
using System.Collections.Generic;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Queries
{
    public class GetDocuments : FhirQuery<IList<FhirDocumentReference>>, IPatientTrans
    {
        public static readonly string NAME = "getDocuments";

        public string PatientId { get; set; }

        public GetDocuments() : base(NAME)
        {
            ErrorMessage = HealthStrings.careplan_documents_geterr;
            // Uses level 2, the same as GetCarePlansForPatient, which selects the same attachment
            // fields.
            AccessLevel = 2;
        }

        protected override GraphQLRequest CreateRequest()
        {
            // Attachments return a url, size and hash but not the content, so reading the file
            // itself takes a separate fetch by url.
            return new GraphQLRequest() {
                Query = @"query getDocuments($pid: ID!) {
                  getDocuments(patientId: $pid) {
                       id
                       subject {
                           reference
                       }
                       context {
                           related {
                               reference
                           }
                       }
                       content {
                           attachment {
                               contentType
                               url
                               size
                               hash
                               title
                               creation
                           }
                       }
                   }
                }",
                Variables = new { pid = PatientId }
            };
        }
    }
}
