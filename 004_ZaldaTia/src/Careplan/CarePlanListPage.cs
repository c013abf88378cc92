/*
 * Shows the patient's care plans as a list of tappable rows under a heading and instructions. The
 * ViewModel pushes its filtered plans into a DynamicListAdapter through OnViewData, and the
 * adapter builds one row per plan with PlanItem. A tap sends the row index back to
 * CarePlanListVM.CarePlanSelected, which looks it up in the same list it passed here, so rows and
 * indices stay aligned. OnViewStatus passes the page's activation to the adapter.
 */
using System.Collections.Generic;
using VelriRen;
using VelriRen.App;
using VelriRen.XF;
using VelriRen.XF.Adapters;
using VelriRen.XF.Views;

using PeldeVan.Fhir.Data;

using Xamarin.Forms;

namespace ZaldaTia.Careplan
{
    public class CarePlanListPage : TopBarPage, IDataView<IList<CarePlan>>
    {
        /// <summary>
        /// The adapter owns the list rows. It is wired up in the constructor but holds no data
        /// until the ViewModel delivers a query result through OnViewData.
        /// </summary>
        DynamicListAdapter<CarePlan> listView;
        
        /// Create the view with its ViewModel
        /// @param vm ViewModel
        public CarePlanListPage(DralavanViewModel vm) : base(vm)
        {
            Label header = new Label
            {
                Style = (Style)Application.Current.Resources["Heading3Style"],
                Text = HealthStrings.careplan_planlist_title,
                Margin = new Thickness(LibStyles.Dims[15], 0)
            };
            AddChildView(header);

            Label instr = new Label
            {
                Style = (Style)Application.Current.Resources["BodyTextStyle"],
                Text = HealthStrings.careplan_planlist_instr,
                Margin = new Thickness(LibStyles.Dims[15], 0, LibStyles.Dims[15], LibStyles.Dims[13])
            };
            AddChildView(instr);
            
            listView = new DynamicListAdapter<CarePlan>()
            { 
                EmptyLabel = HealthStrings.careplan_planlist_empty
            };
            // The row factory and the click handler are attached before the adapter creates its
            // views and before any data arrives.
            listView.CreateItem += PlanItem;
            listView.OnItemClicked += OnItemClicked;

            // Every view the adapter returns gets the same side margin as the heading texts, so
            // the list lines up with them.
            IList<View> views = listView.CreateViews(-1, Application.Current.Resources);
            foreach (View v in views)
            {
                v.Margin = new Thickness(LibStyles.Dims[15], 0);
                AddChildView(v);
            }

            base.AddAdapterViews(new HomeButtonAdapter(vm));
        }

        /// <summary>
        /// Create view for the given item of the list.
        /// </summary>
        /// <param name="item">CarePlan for the item</param>
        /// <returns></returns>
        ClickableFrame PlanItem(CarePlan item)
        {
            // Each row is a horizontal stack with two parts: the plan title, which expands into
            // the free width, and a fixed-size open icon pushed to the end. The stack is wrapped
            // in a ClickableFrame that shows the pressed color on a tap.
            Label label = new Label
            {
                Text = item.title,
                Style = (Style)Application.Current.Resources["NavigateTextStyle"],
                HorizontalOptions = LayoutOptions.StartAndExpand            
            };
           
            Image icon = new Image
            {
                Source = "icon_open_light.png",
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = LibStyles.Dims[19],
                HeightRequest = VelriRen.LibStyles.Dims[19]
            };
            
            StackLayout row = new StackLayout
            {
                Children = { label, icon },
                Orientation = StackOrientation.Horizontal
            };

            ClickableFrame frame = new ClickableFrame
            {
                Style = (Style)Application.Current.Resources["OpenFieldStyle"],
                PressedColor = (Color)Application.Current.Resources["LightPressedColor"],
                Padding = LibStyles.Dims[11],
                Content = row
            };

            return frame;
        }

        /// <summary>
        /// Called from DataQueryVM with new data for this view
        /// </summary>
        /// <param name="data">Currently the CarePlanList</param>
        public void OnViewData(IList<CarePlan> data)
        {
            listView.SetData(data);
        }

        /// <summary>
        /// Called by the current guiView when the status is updated
        /// <c>VIEW_DEACTIVATED</c>, <c>VIEW_ACTIVATED</c> or <c>VIEW_UPDATED</c>
        /// </summary>
        /// <param name="status">One of the status</param>
        /// <param name="active">True when active</param>
        public void OnViewStatus(int status, bool active)
        {
            listView.SetActive(active);
        }

        /// <summary>
        /// The index is the row's position in the list last given to SetData, which is the
        /// ViewModel's filtered Data. CarePlanSelected checks that the index is in range before
        /// using it.
        /// </summary>
        void OnItemClicked(int index)
        {
            ((CarePlanListVM)ViewModel).CarePlanSelected(index);
        }

    }
}
