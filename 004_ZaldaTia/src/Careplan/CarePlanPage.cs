/*
 * Renders one care plan's details in a scrolling column: title, description, the plan's
 * activities, and a document list when the plan has documents. SetViewModel stores the CarePlanVM
 * and rebuilds the content from its CarePlan, so installing a new model redraws the page. A tap on
 * a document takes that document's first attachment and hands it to the ViewModel, which passes it
 * on to CareController to open the file.
 */
using System.Collections.Generic;

using VelriRen;
using VelriRen.App;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;
using VelriRen.XF;
using VelriRen.XF.Adapters;
using VelriRen.XF.Views;

using Xamarin.Forms;

namespace ZaldaTia.Careplan
{
    public class CarePlanPage : TopBarPage
    {
        CarePlanVM model;
        StackLayout layout;

        /// Constructor
        public CarePlanPage(DralavanViewModel vm) : base(vm)
        {
            // All plan content goes into this stack. SetPlan empties and refills it, and the
            // ScrollView around it lets long plans scroll.
            layout = new StackLayout
            {
                Margin = new Thickness(LibStyles.Dims[15], 0, LibStyles.Dims[15], LibStyles.Dims[11])
            };

            ScrollView sView = new ScrollView
            {
                Content = layout
            };

            AddChildView(sView);

            SetViewModel(vm); // install the first model
        }

        public override void SetViewModel(DralavanViewModel vm)
        {
            base.SetViewModel(vm);
            // The model must be stored before SetPlan runs, because OnDocument later reads the
            // documents through model.CarePlan.
            model = (CarePlanVM)vm;
            SetPlan(model.CarePlan);
        }

        public void SetPlan(CarePlan plan)
        {
            // out with the old in with the new. Scrolling adjusted automatically
            layout.Children.Clear();

            Label header = new Label
            {
                Style = (Style)Application.Current.Resources["Heading3Style"],
                Text = plan.title
            };
            layout.Children.Add(header);

            Label description = new Label
            {
                Style = (Style)Application.Current.Resources["BodyTextStyle"],
                Text = plan.description,
                Margin = new Thickness(0, 0, 0, LibStyles.Dims[13])
            };
            layout.Children.Add(description);

            Label activitiesHeader = new Label
            {
                Style = (Style)Application.Current.Resources["Heading4Style"],
                Text = HealthStrings.careplan_plan_activities
            };
            layout.Children.Add(activitiesHeader);

            // A null or empty activity list shows a placeholder text instead, so the section is
            // never blank under its heading.
            if (plan.activity == null || plan.activity.Count == 0)
            {
                Label nothing = new Label
                {
                    Style = (Style)Application.Current.Resources["SmallTextStyle"],
                    Text = HealthStrings.careplan_plan_noactivities,
                    Margin = new Thickness(0, 0, 0, LibStyles.Dims[12])
                };
                layout.Children.Add(nothing);
            }
            else
            {
                // One ActivityView is added per activity, in list order.
                foreach (var a in plan.activity)
                {
                    ActivityView actv = new ActivityView(a);
                    layout.Children.Add(actv);
                }
            }

            // The documents heading and list are added only when at least one document exists.
            // Otherwise the whole section is left out.
            if (plan.documents != null && plan.documents.Count > 0)
            {
                Label docu = new Label()
                {
                    Style = (Style)Application.Current.Resources["Heading4Style"],
                    Text = HealthStrings.careplan_documents_title
                };
                layout.Children.Add(docu);

                // List with a single ClickableFrame with the document
                // Note: The List Adapter is required because it manages the ClickableFrame
                DynamicListAdapter<FhirDocumentReference> list = new DynamicListAdapter<FhirDocumentReference>()
                {
                    Scroll = false,
                    Indicator = false
                };

                // A new adapter is made on every SetPlan call. Its row factory and click handler
                // are attached before the views are created and the data is set.
                list.CreateItem += DocItem;
                list.OnItemClicked += OnDocument; 

                IList<View> views = list.CreateViews(-1, Application.Current.Resources);
                list.SetData(plan.documents);
                // Only the first view the adapter returns is added to the layout.
                layout.Children.Add(views[0]);
            }
        }


        /// <summary>
        /// Create view for the given item of the list.
        /// </summary>
        /// <param name="item">Document reference for the item</param>
        /// <returns></returns>
        ClickableFrame DocItem(FhirDocumentReference item)
        {
            // Only the first content entry of a document is shown. When that entry has no
            // attachment, the method returns null instead of a row.
            FhirAttachement att = item.content[0]?.attachment;
            if (att == null)
            {
                return null;
            }

            Label label = new Label
            {
                Text = att.title,
                Style = (Style)Application.Current.Resources["Heading4Style"],
                HorizontalOptions = LayoutOptions.StartAndExpand            
            };
           
            Image icon = new Image
            {
                Source = "icon_document.png",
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
                Style = (Style)Application.Current.Resources["DocumentFieldStyle"],
                PressedColor = (Color)Application.Current.Resources["DarkPressedColor"],
                Padding = LibStyles.Dims[11],
                Content = row
            };

            return frame;
        }

        /// <summary>
        /// The index is a position in model.CarePlan.documents, the list handed to the adapter in
        /// SetPlan. A document whose first content entry has no attachment is ignored.
        /// </summary>
        void OnDocument(int index)
        {
            FhirAttachement att = model.CarePlan.documents[index]?.content[0]?.attachment;
            if (att != null)
            {
                model.ShowDocument(att);
            }
        }

    }
}
