/*
 * Loads the patient's care plans through a transaction shared on the data layer and keeps only the
 * plans whose status contains "active". The filtered list becomes Data and is passed to the page.
 * Tap indices from the page are resolved against that same list before CareController.ShowCarePlan
 * opens the plan.
 */
using System;
using System.Collections.Generic;

using VelriRen;
using VelriRen.App;
using VelriRen.Session;
using VelriRen.XF;
using VelriRen.XF.Views;

using PeldeVan.Fhir.Data;
using ZaldaTia.Careplan;
using ZaldaTia.Queries;

using Xamarin.Forms;
using System.Collections;
using ZaldaTia.Session;

namespace ZaldaTia.Careplan
{
    public class CarePlanListVM : DataQueryVM<IList<CarePlan>>
    {
        public CarePlanListVM(ModuleController mc, string id) : base(mc, id)
        { }

        // Need to override because it need to filter active careplan only
        public override void OnQueryData(string name, IList<CarePlan> data)
        {
            // A fresh list is built for each result, so a new query result replaces the earlier
            // data instead of adding to it.
            Data = new List<CarePlan>();
            foreach (CarePlan cp in data)
            {
                if (cp.status.Contains("active"))
                {
                    Data.Add(cp);
                }
            }

            listener?.OnViewData(Data);
        }
        
        

        /// <summary>
        /// Return the query defined in Mod_Care
        /// </summary>
        /// <param name="dl">DataLayer</param>
        /// <returns>DataQueryItem as DataQuery</returns>
        protected override DataQuery<IList<CarePlan>> GetQuery(IDataLayer dl)
        {
            // The transaction is looked up by name and is created and registered only when it is
            // absent. CareController builds a new CarePlanListVM for each request, and each new
            // instance reuses the transaction already on the data layer.
            GetCarePlansForPatient gcp = (GetCarePlansForPatient)dl.GetTransaction(GetCarePlansForPatient.NAME);
            if (gcp == null)
            {
                gcp = new GetCarePlansForPatient(); 
                dl.AddTransaction(gcp);
            }
            return gcp;
        }

        public void CarePlanSelected(int index)
        {
            if (index >= 0 && index < Data.Count)
            {
                CarePlanSelected(Data[index]);
            }
            else
            {
                Controller.Log.Error("CarePlan selected invalid index #", null, index);
            }
        }

        public void CarePlanSelected(CarePlan cPlan)
        {
            Controller.Log.Info("Selected CarePlan $", cPlan.title);
            ((CareController)Controller).ShowCarePlan(cPlan);
        }


    }
}
