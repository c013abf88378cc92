/*
 * Renders a repeating record list: a heading, optional info text, and a vertical stack rebuilt
 * from the item's records. CreateImpl builds the stack empty and stores the resource dictionary.
 * Records appear only when Refresh is called with Changed: it first calls OnRemoved on the
 * previous child adapters and then rebuilds the stack through CreateContent. Each record gets a
 * factory-made child adapter, an optional delete button and a separator, followed by an optional
 * add button.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.XF.Adapters {
    /// <summary>
    /// Implementation of repeatable item
    /// </summary>
    public class RepeatAdapter : GroupAdapter {

        // Reference of model
        protected RepeatItem model;

        // Internal and external references
        protected AdapterFactory factory;
        /// <summary>
        /// Kept from CreateImpl because CreateContent runs later, from Refresh, and has no
        /// dictionary argument, so CreateImpl must run first.
        /// </summary>
        protected ResourceDictionary resDir;

        /// <summary>
        /// Content starts null, so the first Changed refresh has no old adapters to remove.
        /// </summary>
        public RepeatAdapter (RepeatItem item, AdapterFactory fact) : base(item) {
            model = item;
            factory = fact;

            // At the moment, we don't allow the content to be populated by logic
            content = null;
        }

        protected override IList<View> CreateImpl (int layoutSpace, ResourceDictionary res) {

            resDir = res;

            IList<View> views = new List<View>();

            if (model.Label != null) {
                Label lbl = new Label() {
                    Text = model.Label
                };
                 
                if(model.RenderSize == ViewItem.RENDERSIZE_EXPANSIVE) {
                    lbl.Style = (Style)res["Heading3Style"];
                }
                else {
                    lbl.Style = (Style)res["Heading4Style"];
                }

                // A heading without info text carries the bottom margin itself; otherwise the info
                // label below carries it.
                if(model.Info == null) {
                    lbl.Margin = new Thickness(0, 0, 0, LibStyles.Dims[12]);
                }

                views.Add(lbl);
            }

            if (model.Info != null) {
                Label label = new Label() {
                    Style = (Style)res["BodyTextStyle"],
                    Text = model.Info,
                    Margin = new Thickness(0, 0, 0, LibStyles.Dims[12])
                };
                views.Add(label);
            }

            // Create layout
            layout = new StackLayout() {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The stack is added empty here; CreateContent fills it on refresh.
            views.Add(layout);
            return views;
        }

        /// <summary>
        /// Refresh model content
        /// </summary>
        protected void CreateContent() {

            // Clear all items and create anew
            layout.Children.Clear();
            content = new List<XamAdapter>();

            // Add all items in record
            int index = 0;
            foreach (ViewItem ri in model) {

                XamAdapter action = factory.CreateAdapter(ri);
                content.Add(action);

                var views = action.CreateViews(-1, resDir);      // Create views with full layout space
                foreach (var view in views) {
                    layout.Children.Add(view);
                }

                // Add delete button as necessary
                if (model.CanDelete) {

                    // A remove button should be added
                    Button deleteBtn = new Button() {
                        Style = (Style)resDir["NegativeButtonStyle"],
                        Text = LibStrings.common_form_delete,
                        WidthRequest = LibStyles.Dims[16],
                        HorizontalOptions = LayoutOptions.Center,
                        CommandParameter = index
                    };
                    // The index is fixed in CommandParameter when the row is built, so with three
                    // records the buttons pass 0, 1 and 2 to DeleteItem; the indexes are
                    // renumbered only when the next Changed refresh rebuilds the stack.
                    deleteBtn.Clicked += delegate (object sender, EventArgs args) {
                        model.DeleteItem((int)((Button)sender).CommandParameter);
                    };
                    layout.Children.Add(deleteBtn);
                }

                // Add a separator
                layout.Children.Add(new BoxView() {
                    BackgroundColor = (Color)resDir["SeparatorColor"],
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                });

                index++;
            }

            // Add display to add more records if set
            if (model.AddLabel != null) {
                Button addBtn = new Button() {
                    Style = (Style)resDir["AffirmativeButtonStyle"],
                    Text = (model.AddLabel),
                    WidthRequest = LibStyles.Dims[16],
                    HorizontalOptions = LayoutOptions.Center
                };
                // This only asks the model for a new item and leaves the stack unchanged; the
                // record is shown once Refresh rebuilds the stack.
                addBtn.Clicked += delegate (object sender, EventArgs args) {
                    model.AddItem();
                };
                layout.Children.Add(addBtn);
            }
        }

        /// <summary>
        /// Only the references are dropped here, so the next Refresh starts with no old adapters to
        /// remove.
        /// </summary>
        protected override void RemoveImpl() {

            // Reference removal
            content = null;
        }

        public override void Refresh(UIFlags flag = UIFlags.None) {
            // Both conditions are needed: layout exists only after CreateImpl, and refreshes
            // without Changed leave the records as they are.
            if (layout != null && (flag & UIFlags.Changed) != 0) {

                // Free previous model childrend
                if (content != null) {
                    // The previous adapters are told of their removal before CreateContent
                    // replaces the list that holds them.
                    foreach (var adapter in content) {
                        adapter.OnRemoved();
                    }
                }

                CreateContent();
            }
        }
    }
}
