/*
 * Builds the Xamarin.Forms page shown after the questionnaire is finished: form title,
 * instructions, a tappable summary frame, date and time pickers for the authored timestamp, and a
 * back and send button row. Every action goes through QuestDoneVM: summary, back and send forward
 * to the task, and picker changes go to UpdateResponseDate or UpdateResponseTime. When those
 * reject a future moment they return a value that the page writes back into the picker with its
 * handler detached, so the correction does not trigger another update. Refresh loads the stored
 * timestamp into the pickers the same way.
 */
using System;
using System.ComponentModel;

using Xamarin.Forms;

using VelriRen;
using VelriRen.XF;
using VelriRen.XF.Views;

namespace ZaldaTia.Question {
public class QuestDonePage : TopBarPage {

private QuestDoneVM model;

private ClickableFrame sumButton;

private DralavanDatePicker datePicker;
private DralavanTimePicker timePicker;

public QuestDonePage(VelriRen.App.DralavanViewModel vm) : base(vm) {
    // Throws InvalidCastException if the page is given any other view model type.
    model = (QuestDoneVM) vm;

    // Form title
    var formTitleLbl = new Label() { Text = model.FormTitle, Margin = new Thickness(0, LibStyles.Dims[11], 0, 0),
            Style = (Style) Application.Current.Resources["Heading3Style"] };

    // Instructions
    var instrLbl = new Label() { Text = HealthStrings.question_done_instr,
        Style = (Style) Application.Current.Resources["BodyTextStyle"],
        Margin = new Thickness(0, 0, 0, LibStyles.Dims[13]) };

    var sumInstrLbl = new Label() { Text = HealthStrings.question_done_suminstr,
        Style = (Style) Application.Current.Resources["BodyTextStyle"] };

    // Summary button
    var sumLbl = new Label() { Text = HealthStrings.question_done_summary, Style = (Style) Application.Current.Resources["SmallLabelStyle"], TextColor = (Color) Application.Current.Resources["LightTextColor"],
        HorizontalOptions = LayoutOptions.StartAndExpand };
    var sumEdit = new Image() { Source = "icon_edit_light.png", WidthRequest = LibStyles.Dims[19], HeightRequest =  LibStyles.Dims[19], HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };
    var sumContent = new StackLayout() { Children = { sumLbl, sumEdit }, Orientation = StackOrientation.Horizontal };
    // Kept as a field so Refresh can clear its state flags while controls are updated and enable
    // it again afterwards.
    sumButton = new ClickableFrame() { Content = sumContent, Style = (Style) Application.Current.Resources["OpenFieldStyle"], PressedColor = (Color) Application.Current.Resources["LightPressedColor"], Padding = LibStyles.Dims[11] };
    // Opens the response summary as a separate modal through the view model.
    sumButton.OnClick += (ClickableFrame sender) => { model.ShowSummary(); };

    // Authored
    var dateLbl = new Label() { Text = HealthStrings.question_done_date, 
        Style = (Style) Application.Current.Resources["BodyTextStyle"],
        Margin = new Thickness(0, LibStyles.Dims[13], 0, 0) };

    // MaximumDate is taken once at construction, so the picker offers only dates up to that
    // moment; "D" is the long date pattern.
    datePicker = new DralavanDatePicker() { Style = (Style) Application.Current.Resources["DatePickerStyle"],
        Image = "view_date",
        HorizontalOptions = LayoutOptions.FillAndExpand, MaximumDate = DateTime.Now, Format = "D" };
    datePicker.DateSelected += OnDateChanged;
    
    // "t" is the short time pattern; the time picker has no maximum, so future times are caught
    // only by UpdateResponseTime.
    timePicker = new DralavanTimePicker() { Style = (Style) Application.Current.Resources["TimePickerStyle"],
        HorizontalOptions = LayoutOptions.FillAndExpand, Format = "t" };
        // Time changes are observed through PropertyChanged and filtered for the Time property in
        // OnPropertyChanged.
        timePicker.PropertyChanged += OnPropertyChanged;

    // main content: scroll view!
    var content = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand,
            Margin = new Thickness(LibStyles.Dims[15],0), 
            Children = { formTitleLbl, instrLbl, sumInstrLbl, sumButton, 
                dateLbl, datePicker, timePicker
            } };
    var scroll = new ScrollView { Content = content, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
    
    AddChildView(scroll);

    // BOTTOM BUTTONS
    Grid buttons = new Grid();
    // One auto-height row and two equal star columns put back on the left and send on the right at
    // the same width share.
    buttons.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
    buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
    buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
    buttons.RowSpacing = 0; 
    buttons.ColumnSpacing = LibStyles.Dims[12];
    buttons.HorizontalOptions = LayoutOptions.FillAndExpand; buttons.VerticalOptions = LayoutOptions.End;
    buttons.Margin = new Thickness(LibStyles.Dims[15], LibStyles.Dims[11], LibStyles.Dims[15], LibStyles.Dims[15]);

    ClickableFrame backBtn = new ClickableFrame() { Content = new Label() { Text = LibStrings.common_form_prev, 
                    Style = (Style) Application.Current.Resources["ClickableTextStyle"] }, 
                    BorderWidth = 0, Style = (Style) Application.Current.Resources["ClickableAreaStyle"],
                    Padding = LibStyles.Dims[11],
                    HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
    backBtn.OnClick += (ClickableFrame sender) => { OnBackClicked(); };
    buttons.Children.Add(backBtn, 0, 0);

    Button btn = new Button { Text = HealthStrings.question_done_send, 
                Style = (Style) Application.Current.Resources["AffirmativeButtonStyle"],
                HorizontalOptions = LayoutOptions.FillAndExpand };
    // Send calls ResponseDone, which starts the task's SendResponse.
    btn.Clicked += (object o, EventArgs e) => { model.ResponseDone(); };
    buttons.Children.Add(btn, 1, 0);
    
    AddChildView(buttons);

}

public override void Refresh() {

    // Update controls in non-signalling way (don't TRIGGER CHANGES!)

    sumButton.StateFlags = 0;

    // When the form has no authored value, the pickers keep whatever they already show.
    DateTimeOffset? formAuthored = model.FormAuthored;
    if(formAuthored != null) {
        // Handlers are detached while the stored value is loaded, so showing it does not write it
        // straight back into the form data.
        datePicker.DateSelected -= OnDateChanged;
        timePicker.PropertyChanged -= OnPropertyChanged;

        // LocalDateTime converts the stored offset to the device's local time before it is
        // displayed.
        datePicker.Date = ((DateTimeOffset) formAuthored).LocalDateTime;
        timePicker.Time = ((DateTimeOffset) formAuthored).LocalDateTime.TimeOfDay;

        datePicker.DateSelected += OnDateChanged;
        timePicker.PropertyChanged += OnPropertyChanged;
    }

    sumButton.StateFlags = ClickableFrame.Flags.ENABLED;

}

public void OnBackClicked() {
    model.ReturnToForm();
}

public void OnDateChanged(object sender, DateChangedEventArgs e) {
    // A null result means the date was accepted. A non-null result is the stored timestamp
    // returned after a future date was rejected; for example, picking tomorrow resets the picker
    // to the previous date.
    DateTimeOffset? fixedDate = model.UpdateResponseDate(e.NewDate);
    if(fixedDate != null) {
        datePicker.DateSelected -= OnDateChanged;
        datePicker.Date = ((DateTimeOffset) fixedDate).LocalDateTime;
        datePicker.DateSelected += OnDateChanged;
    }
}

private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
{
    if(e.PropertyName == TimePicker.TimeProperty.PropertyName) 
    {
        // TimeSpan.MinValue is never passed on to the model.
        if(timePicker.Time != TimeSpan.MinValue) {
            DateTimeOffset? fixedDateTime = model.UpdateResponseTime(timePicker.Time);
            if(fixedDateTime != null) {
                timePicker.PropertyChanged -= OnPropertyChanged;
                timePicker.Time = ((DateTimeOffset) fixedDateTime).LocalDateTime.TimeOfDay;
                timePicker.PropertyChanged += OnPropertyChanged;
            }
        }
    }
}

} // QuestDonePage

} // ZaldaTia.Question
