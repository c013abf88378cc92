/*
 * Shows a manual-entry screen for one measurement type. DataEntryVM carries the MeasurementType.
 * DataEntryPage builds an ObservationLayout in manual mode above a full-width OK button, then sets
 * its title from the type's label. The view model must be a DataEntryVM, because SetViewModel
 * casts to it. Tapping the button asks the layout for its observation.
 */
using System;
using Xamarin.Forms;
using VelriRen;
using VelriRen.App;
using VelriRen.XF;

namespace ZaldaTia.Measure {
    public class DataEntryVM : DralavanViewModel {
        public MeasurementType MeasType { get; private set; }

        /// <summary>
        /// Constructs a new DataEntryVM
        /// </summary>
        /// <param name="mc">The ModuleController to use.</param>
        /// <param name="id">The id for this ViewModel.</param>
        /// <param name="measType">The type of measurement to enter.</param>
        public DataEntryVM(ModuleController mc, String id, MeasurementType measType) : base(mc, id, null) {
            // MeasType is set once here and its setter is private, so the page can read the type
            // but not change it.
            MeasType = measType;
        }
    }

    public class DataEntryPage : DralavanPage {
        private DataEntryVM viewModel;
        private ObservationLayout obsLayout;

        public DataEntryPage(DralavanViewModel vm) : base(vm) {
            // The side margins use the same Dims entry as the button's margin, and the bottom
            // margin is 0, so the button sits directly under the layout.
            obsLayout = new ObservationLayout(ObservationLayout.Content.Manual) {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(LibStyles.Dims[11], LibStyles.Dims[13], LibStyles.Dims[11], 0)
            };

            Button button = new Button {
                Style = (Style) Application.Current.Resources["ButtonStyle"],
                Text = HealthStrings.measure_manual_ok,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = LibStyles.Dims[11]
            };
            button.Clicked += OnButtonClicked;

            StackLayout layout = new StackLayout {
                BackgroundColor = (Color) Application.Current.Resources["BackgroundColor"],
                Children = { obsLayout, button }
            };

            Content = layout;

            SetViewModel(vm);
        }

        public override void SetViewModel(DralavanViewModel vm) {
            base.SetViewModel(vm);
            // The cast throws InvalidCastException for any other DralavanViewModel, so this page
            // accepts only a DataEntryVM; the title then needs MeasType to be non-null.
            viewModel = (DataEntryVM)vm;

            this.Title = String.Format(HealthStrings.measure_manual_header, viewModel.MeasType.Label);
        }

        public void OnButtonClicked(object sender, EventArgs e) {
            obsLayout.GetObservation();
        }
    }
}
