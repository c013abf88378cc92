/*
 * Shows a read-only summary of a filled form: each answered question with its answer text, plus an
 * optional button that leads back to that question. Refresh clears and rebuilds the whole layout
 * from the view model's form items. RenderItem walks each item and its nested items recursively. A
 * button click passes the item's link id to the view model, which returns to the form. A link at
 * the end of the list scrolls back to the top.
 */
using System;
using VelriRen;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.XF;
using VelriRen.XF.Views;
using Xamarin.Forms;

namespace ZaldaTia.Question
{
    public class ResponseListPage : TopBarPage
    {
        /// <summary>
        /// This is the constructor's view model cast once, so that its form methods can be called
        /// without casting again.
        /// </summary>
        private ResponseListVM model;
        private ScrollView scroll;
        private StackLayout formLayout;

        public ResponseListPage(DralavanViewModel vm) : base(vm)
        {
            // The cast throws InvalidCastException for any other view model type, so this page
            // works only with ResponseListVM.
            model = (ResponseListVM)vm;

            formLayout = new StackLayout() {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(LibStyles.Dims[15], 0, LibStyles.Dims[15], LibStyles.Dims[10])
            };
            scroll = new ScrollView() {
                Content = formLayout,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            
            // The scroll view wraps formLayout, so the top link's ScrollToAsync(0, 0) brings the
            // heading back into view.
            AddChildView(scroll);
        }

        // ----------------------------------------------------- Methods ------

        public override void Refresh()
        {
            // Clearing first lets Refresh run on every showing without stacking duplicate rows.
            formLayout.Children.Clear();

            Label title = new Label() {
                Style = (Style)Application.Current.Resources["Heading3Style"], 
                Text = HealthStrings.question_response_title,
                Margin = new Thickness(0, LibStyles.Dims[11], 0, 0)
            };
            formLayout.Children.Add(title);

            Label instr = new Label() {
                Style = (Style)Application.Current.Resources["BodyTextStyle"],
                Text = HealthStrings.question_response_instr,
                Margin = new Thickness(0, 0, 0, LibStyles.Dims[12])
            };
            formLayout.Children.Add(instr);

            // The handle starts at the first top-level item and advances with NextNode. A
            // separator follows each top-level item, but the nested items drawn inside it get
            // none.
            IDataHandle it = model.GetFormItems();
            ResponseListVM vm = (ResponseListVM)ViewModel;
            while (it.HasNode)
            {
                // Links is read on each Refresh, so a change to it shows only after the next
                // rebuild.
                RenderItem(it, vm.Links);
                formLayout.Children.Add(new BoxView() {
                    BackgroundColor = (Color)Application.Current.Resources["SeparatorColor"],
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                });
                it.NextNode();
            }
            
            Image img = new Image() {
                Source = "bar_top.png",
                WidthRequest = LibStyles.Dims[19],
                HeightRequest = LibStyles.Dims[19],
                VerticalOptions = LayoutOptions.Center
            };
            Label lab = new Label() {
                Style = (Style)Application.Current.Resources["LabelStyle"],
                Text = LibStrings.common_form_top, 
                TextDecorations = TextDecorations.Underline,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0)
            };
            StackLayout innerLayout = new StackLayout() {
                Orientation = StackOrientation.Horizontal,
                Children = { img, lab }
            };
            ClickableFrame f = new ClickableFrame() {
                Style = (Style)Application.Current.Resources["ClickableAreaStyle"],
                BorderWidth = 0,
                Content = innerLayout,
                HorizontalOptions = LayoutOptions.Center,
                StateFlags = ClickableFrame.Flags.VISIBLE
            };
            f.OnClick += delegate(ClickableFrame sender) {
                scroll.ScrollToAsync(0, 0, true);
            };
            formLayout.Children.Add(f);
        }

        /// <summary>
        /// Adds a question and answer row only when the item has an answer node. It then recurses
        /// into the child items whether or not there was an answer, so group items without answers
        /// still show their nested questions.
        /// </summary>
        protected void RenderItem(IDataHandle item, bool links)
        {
            IDataHandle ansRoot = item.GetHandle("answer");
            if (ansRoot.HasNode)
            {
                // question
                Label qText = new Label() {
                    Style = (Style)Application.Current.Resources["SmallTextStyle"],
                    Text = item.GetString("text", "")
                };
                formLayout.Children.Add(qText);

                // answer
                IConvertible val = null;
                // The first answer's value comes from the first field present, checked in this
                // order: boolean, integer, decimal, string, then the coding's display text.
                try {
                    if (ansRoot.HasValue("valueBoolean")) { 
                        val = ansRoot.GetValue("valueBoolean"); 
                    } else if (ansRoot.HasValue("valueInteger")) { 
                        val = ansRoot.GetValue("valueInteger"); 
                    } else if (ansRoot.HasValue("valueDecimal")) { 
                        val = ansRoot.GetValue("valueDecimal");
                    } else if (ansRoot.HasValue("valueString")) { 
                        val = ansRoot.GetValue("valueString");
                    } else {
                        val = ansRoot.GetValue("valueCoding/display");
                    }
                } catch (DataNotFoundException) { /* don't do anything in case this throws, substitute for empty string */ }
                // The loop starts with NextNode, which skips the first answer already read. Each
                // further answer adds only its coding display, or an empty string when that is
                // missing, so codings A, B and C give "A, B, C".
                string txt = val == null ? "" : val.ToString();
                for (ansRoot.NextNode(); ansRoot.HasNode; ansRoot.NextNode())
                    txt += ", " + ansRoot.GetString("valueCoding/display", "");
                StackLayout aLayout = new StackLayout() {
                    Orientation = StackOrientation.Horizontal
                };
                Label aText = new Label() {
                    Style = (Style)Application.Current.Resources["SmallLabelStyle"],
                    Text = txt,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                aLayout.Children.Add(aText);
                if (links)
                {
                    // The item's linkId is stored in AutomationId, so the single shared click
                    // handler can tell which question was chosen.
                    Button b = new Button() {
                        Style = (Style)Application.Current.Resources["MiniButtonStyle"],
                        Text = HealthStrings.question_response_link,
                        HorizontalOptions = LayoutOptions.End,
                        Padding = new Thickness(LibStyles.Dims[11], LibStyles.Dims[10]),
                        AutomationId = item.GetString("linkId")
                    };
                    b.Clicked += OnItemClicked;
                    aLayout.Children.Add(b);
                }
                formLayout.Children.Add(aLayout);
            }

            IDataHandle childItem = item.GetHandle("item");
            while (childItem.HasNode)
            {
                RenderItem(childItem, links);
                childItem.NextNode();
            }
        }

        internal void OnItemClicked(object sender, EventArgs e)
        {
            // The cast holds because this handler is attached only to buttons built in RenderItem.
            Button b = (Button) sender;
            model.ResponseItemSelected(b.AutomationId);
        }
    }
}
