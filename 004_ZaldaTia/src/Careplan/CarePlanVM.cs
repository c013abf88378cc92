/*
 * Holds the care plan shown on the plan page and forwards document requests to CareController,
 * which joins the attachment's URL to the API base URL and opens it.
 */
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;
using VelriRen;
using VelriRen.App;

namespace ZaldaTia.Careplan
{
    public class CarePlanVM : DralavanViewModel
    {
        public CarePlan CarePlan { get; set; }

        public CarePlanVM(ModuleController mc, string id) : base(mc, id, null)
        {
 
        }

        public void ShowDocument(FhirAttachement fa)
        {
            ((CareController)Controller).ShowDocument(fa);
        }
    }
}
