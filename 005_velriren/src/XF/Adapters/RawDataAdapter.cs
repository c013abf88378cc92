using System;
using System.Collections.Generic;

using Xamarin.Forms;

using VelriRen.UI;
using VelriRen.UI.Model;
using VelriRen.Data;

namespace VelriRen.XF.Adapters {
    /// <summary>
    /// Basic output element
    /// </summary>
    public class RawDataAdapter : XamAdapter {

        // Reference of data model
        private RawDataItem model;

        // Keep reference of generated element we want to target for refreshing
        private StackLayout layout;

        // Background colours that we will apply to nested nodes
        public static Color[] Background = new Color[] {
            Color.FromUint(0xffdde4b3),
            Color.FromUint(0xffb0b9d1),
            Color.FromUint(0xffff9688)
        };

        // Foreground colours that we will apply to nested nodes
        public static Color[] Foreground = new Color[] {
            Color.FromUint(0xff33101f),
            Color.FromUint(0xff33101f),
            Color.FromUint(0xff33101f)
        };

        public RawDataAdapter(RawDataItem item) : base(item) {
            model = item;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res) {

            IList<View> views = new List<View>();

            if (model.Label != null) {
                Label lbl = new Label() {
                    Style = (Style)res["BodyTextStyle"],
                    Text = model.Label
                };
                views.Add(lbl);
            }

            // The group starts empty with the first colour, and every Refresh fills it.
            layout = CreateGroup(null, 0);
            views.Add(layout);

            return views;
        }

        protected override void RemoveImpl() {
            layout = null;
        }

        /// <summary>
        /// Every refresh rebuilds the whole tree; a hidden model leaves an empty group.
        /// </summary>
        public override void Refresh(UIFlags flag = UIFlags.None) {

            // Check for available view and refresh state
            if(layout != null) {

                // Clear all items to rebuild
                layout.Children.Clear();

                // Regenerate visible items
                if (model.HasState(UIFlags.Visible)) {
                    PopulateGroup(layout, model.NodeHandle, 0);
                }

                base.Refresh(flag);
            }
        }

        /// <summary>
        /// Compare background and foreground array size for a valid number of colour schemes
        /// </summary>
        /// <returns></returns>
        private int NumberOfColors() {
            // The shorter array bounds the colour cycle: with 3 backgrounds and 3 foregrounds it
            // gives 3.
            if(Background.Length < Foreground.Length) {
                return Background.Length;
            }
            else {
                return Foreground.Length;
            }
        }

        /// <summary>
        /// Generate a container
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="ci"></param>
        /// <returns></returns>
        private StackLayout CreateGroup(IDataHandle handle, int ci) {

            // ci indexes Background directly, so it must stay below that array's length.
            StackLayout layout = new StackLayout() {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Background[ci],
                Margin = new Thickness(LibStyles.Dims[11], LibStyles.Dims[10], LibStyles.Dims[10], LibStyles.Dims[10])
            };

            // Build the group
            if (handle != null) {
                if(handle.HasNode) {
                    PopulateGroup(layout, handle, ci);
                }
            }

            return layout;
        }

        /// <summary>
        /// Populate a container with the child handle
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="handle"></param>
        /// <param name="ci"></param>
        private void PopulateGroup(StackLayout layout, IDataHandle handle, int ci) {

            // The depth colour wraps: with 3 colours, ci 2 gives next 3, which wraps to 0.
            int nextci = ci + 1;
            if(nextci >= NumberOfColors()) {
                nextci = 0;
            }

            // Siblings are walked by advancing this same handle until HasNode is false, so the
            // handle is consumed.
            while (handle.HasNode) {

                if (handle.IsValueNode) {

                    // Display as value
                    var label_inner = new FormattedString();
                    // Two tabs separate the bold name from its value.
                    label_inner.Spans.Add(new Span { Text = handle.Name + "\t\t", FontAttributes = FontAttributes.Bold });
                    var val = handle.GetValue();
                    // A null value shows as empty text.
                    label_inner.Spans.Add(new Span { Text = (val == null) ? "" : val.ToString() });

                    Label field = new Label() {
                        FontSize = LibStyles.Dims[5],
                        TextColor = Foreground[ci],
                        FormattedText = label_inner
                    };

                    layout.Children.Add(field);

                }
                else {
                    // Display as group field
                    Label field = new Label() {
                        Text = handle.Name,
                        FontAttributes = FontAttributes.Italic,
                        FontSize = LibStyles.Dims[5],
                        TextColor = Foreground[ci]
                    };

                    layout.Children.Add(field);

                    // Create sub group
                    if (handle.ChildCount > 0) {
                        // Each child group recurses with the next colour, so recursion depth
                        // follows the nesting depth of the data.
                        layout.Children.Add(CreateGroup(handle.GetChildHandle(), nextci));
                    }                   
                }

                // Advance handle
                handle.NextNode();
            }
        }
    }
}
