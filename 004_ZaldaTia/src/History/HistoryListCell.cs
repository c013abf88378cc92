/*
 * Defines the list row for one history observation. The fixed header binds the observation's Name
 * and TimeString. Each time the binding context changes, the cell rebuilds an indented stack with
 * one row per observation component, showing its label on the left and its value string on the
 * right.
 */
using Xamarin.Forms;

using VelriRen.XF;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.History {
    public class HistoryListCell : ViewCell {
        StackLayout  valueList;

        public HistoryListCell () {
            Label tlabel = new Label () {
                Style = (Style)Xamarin.Forms.Application.Current.Resources ["SmallLabelStyle"]
            };
            tlabel.SetBinding (Label.TextProperty, "Name");

            Label vlabel = new Label () {
                Style = (Style)Xamarin.Forms.Application.Current.Resources ["SmallTextStyle"],
                HorizontalOptions = LayoutOptions.End
            };
            vlabel.SetBinding (Label.TextProperty, "TimeString");

            StackLayout lname = new StackLayout () {
                Children = { tlabel, vlabel },
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Holds the per-component rows, indented by the small spacing; it starts empty and is
            // filled in OnBindingContextChanged.
            valueList = new StackLayout () {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Margin = new Thickness (VelriRen.LibStyles.Dims [(int)Dim.SMALL_SPACING], 0, 0, 0)
            };

            StackLayout content = new StackLayout () {
                Children = { lname, valueList },
                Orientation = StackOrientation.Vertical,
                Spacing = VelriRen.LibStyles.Dims [(int)Dim.MEDIUM_SPACING],
                Margin = new Thickness (VelriRen.LibStyles.Dims [(int)Dim.LARGE_SPACING],
                                        VelriRen.LibStyles.Dims [(int)Dim.TINY_SPACING])
            };

            View = content;
        }

        /// <summary>
        /// Clearing first keeps rows from the previous binding context out of the cell, and a null
        /// context leaves the stack empty. Any other context must be a HistoryObservation, or the
        /// cast below throws.
        /// </summary>
        protected override void OnBindingContextChanged () {
            base.OnBindingContextChanged ();

            valueList.Children.Clear ();
            if (BindingContext != null) {
                var item = (HistoryObservation)BindingContext;
                // One horizontal row per component, each with a medium bottom margin so
                // consecutive values stay apart inside the zero-spacing stack.
                foreach (FhirObsComponent foc in item.Observation.component) {
                    Label tlabel = new Label () {
                        Text = Loinc.GetComponentLabel (foc),
                        Style = (Style)Xamarin.Forms.Application.Current.Resources ["SmallTextStyle"],
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };

                    Label vlabel = new Label () {
                        Text = foc.GetValueString (),
                        Style = (Style)Xamarin.Forms.Application.Current.Resources ["SmallLabelStyle"],
                        HorizontalOptions = LayoutOptions.End
                    };

                    StackLayout layout = new StackLayout () {
                        Children = { tlabel, vlabel },
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness (0, 0, 0, VelriRen.LibStyles.Dims [(int)Dim.MEDIUM_SPACING])
                    };

                    valueList.Children.Add (layout);
                }
            }
        }
    }
}
