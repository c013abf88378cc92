/*
 * Builds the care profile screen: a heading, a description, lines for the service and the patient,
 * and a scrollable menu taken from the ViewModel's Menu. The service and patient labels stay empty
 * until Refresh fills them from CareProfileVM. CareProfileVM calls Refresh whenever the view is
 * shown.
 */
using System.Collections.Generic;

using VelriRen;
using VelriRen.App;
using VelriRen.XF;
using VelriRen.XF.Adapters;
using VelriRen.XF.Views;
using VelriRen.UI;
using VelriRen.UI.Model;

using Xamarin.Forms;

namespace ZaldaTia.Careplan
{
    /// <summary>
    /// Profile page of the care module
    /// </summary>
    public class CareProfilePage : TopBarPage
    {
        CareProfileVM profileVM;
        MenuListAdapter listView;
        Label service, patient;

        public CareProfilePage(DralavanViewModel vm) : base(vm)
        {
            profileVM = (CareProfileVM)vm;

            // Label centers itself already ..
            Label aboutHeading = new Label
            {
                Style = (Style)Application.Current.Resources["Heading3Style"],
                Text = HealthStrings.careplan_profile_title,
                Margin = new Thickness(0, LibStyles.Dims[11], 0, 0)
            };

            Label description = new Label
            {
                Style = (Style)Application.Current.Resources["BodyTextStyle"],
                Text = HealthStrings.careplan_profile_descr,
                Margin = new Thickness(0, 0, 0, LibStyles.Dims[12])
            };

            // This label is created without text here; Refresh fills it from
            // CareProfileVM.ServiceName.
            service = new Label()
            {               
                Style = (Style)Application.Current.Resources["BodyTextStyle"]
            };

            patient = new Label()
            {
                Style = (Style)Application.Current.Resources["BodyTextStyle"],
                Margin = new Thickness(0, LibStyles.Dims[10], 0, LibStyles.Dims[12])
            };

            // The adapter shows the MenuList built in CareProfileVM. Its first view is wrapped in
            // a ScrollView that fills the remaining height, so a long menu scrolls below the fixed
            // texts.
            listView = new MenuListAdapter(profileVM.Menu);
            IList<View> v = listView.CreateViews(1, Application.Current.Resources);

            ScrollView listScroll = new ScrollView()
            {
                Content = v[0],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };


            StackLayout all = new StackLayout
            {
                Children = { aboutHeading, description, service, patient, listScroll },
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(LibStyles.Dims[15], 0)
            };

            AddChildView(all);

            // Home button
            base.AddAdapterViews(new HomeButtonAdapter(vm));
        }

        public override void Refresh()
        {
            // string.Format formats a null service or patient name as an empty string, so a
            // session without these names still produces a line.
            service.Text = string.Format(HealthStrings.careplan_profile_service, profileVM.ServiceName);
            patient.Text = string.Format(HealthStrings.careplan_profile_patient, profileVM.PatientName);
            listView.Refresh(UIFlags.All);
        }

    }

}
