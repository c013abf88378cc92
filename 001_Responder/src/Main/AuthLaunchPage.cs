/*
 * Builds a launch page that shows the app title, the current service name, a coloured device
 * status with a status button, an editable device name, and buttons to change service or run the
 * main action. Every displayed value comes from an AuthLaunchVM, and Refresh copies those values
 * onto the controls again. Each of the three click handlers first copies the typed device name
 * into the view model and then calls one of its actions, so the model never acts on a stale name.
 * The constructor must create every control before it calls SetViewModel, because SetViewModel and
 * Refresh write straight into them.
 */
using System;
using Xamarin.Forms;
using static Xamarin.Forms.Application;
using VelriRen;
using VelriRen.App;
using VelriRen.XF;
using VelriRen.XF.Views;
using ZaldaTia.Session;

namespace Responder.Main;

public class AuthLaunchPage : DralavanPage
{
    /// <summary>
    /// Typed copy of the view model, set by SetViewModel and used by Refresh and every click
    /// handler.
    /// </summary>
    private AuthLaunchVM authLaunch;

    Color[] statusColors;

    Label service;
    Label status;
    Entry deviceName;
    Button button;
    Button services;

    public AuthLaunchPage (DralavanViewModel vm) : base(vm)
    {
        // Define the status colors
        statusColors = new Color[4];
        // Indexed by the view model's StatusCat, so that value must be 0 to 3; for example,
        // StatusCat 2 picks the yellow colour.
        statusColors[0] = (Color) Current.Resources["ColorStatusOffFront"];
        statusColors[1] = (Color) Current.Resources["ColorStatusRedFront"];
        statusColors[2] = (Color) Current.Resources["ColorStatusYellowFront"];
        statusColors[3] = (Color) Current.Resources["ColorStatusGreenFront"];

        // Title
        Title = ZaldaTia.HealthStrings.session_launch_heading;

        Label appName = new Label
            {
                Style = (Style) Current.Resources["Heading2Style"],
                Text = Strings.app_title,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, LibStyles.Dims[12], 0, LibStyles.Dims[13]),
            };

        // Service
        Label srvDesc = new Label
        {
            Style = (Style) Current.Resources["LabelStyle"],
            Text = ZaldaTia.HealthStrings.session_service_label,
            VerticalOptions = LayoutOptions.Center,
        };

        service = new Label
        {
            Style = (Style) Current.Resources["LabelStyle"],
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(LibStyles.Dims[10], 0),
        };

        StackLayout serviceLine = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Children = { srvDesc, service },
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, LibStyles.Dims[11]),
        };

        // Device status
        Label statDesc = new Label
        {
            Style = (Style) Current.Resources["LabelStyle"],
            Text = ZaldaTia.HealthStrings.session_launch_statlabel,
            VerticalOptions = LayoutOptions.Center,
        };

        status = new Label
        {
            FontSize = LibStyles.Dims[4],
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(LibStyles.Dims[10], 0),
        };

        ClickableFrame statButton = new ClickableFrame
        {
            Style = (Style) Current.Resources["ClickableAreaStyle"],
            BorderWidth = 0,
            Padding = LibStyles.Dims[11],
            StateFlags = ClickableFrame.Flags.Button,
            Content = new Label
            {
                Style = (Style) Current.Resources["ClickableTextStyle"],
                Text = ZaldaTia.HealthStrings.session_launch_statbutton,
            }
        };
        // ClickableFrame's OnClick passes only a sender, which is why OnStatusClicked takes no
        // EventArgs.
        statButton.OnClick += OnStatusClicked;

        StackLayout deviceLine = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Children = { statDesc, status, statButton },
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, LibStyles.Dims[11]),
        };

        // Device name
        Label nameDesc = new Label
        {
            Style = (Style) Current.Resources["SmallTextStyle"],
            Text = ZaldaTia.HealthStrings.session_launch_devname,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
        };

        // Only SetViewModel fills this entry from the model, so later refreshes do not overwrite
        // what the user is typing.
        deviceName = new DralavanEntry
        {
            Style = (Style) Current.Resources["InputStyle"],
            HorizontalOptions = LayoutOptions.Center,
            WidthRequest = LibStyles.Dims[16],
        };

        StackLayout infoArea = new StackLayout
        {
            Children = { appName, serviceLine, deviceLine, nameDesc, deviceName },
            VerticalOptions = LayoutOptions.FillAndExpand,
        };

        // Service change button
        services = new Button()
        {
            Style = (Style) Current.Resources["ButtonStyle"],
            Text = ZaldaTia.HealthStrings.session_service_change,
            HorizontalOptions = LayoutOptions.Center,
            WidthRequest = LibStyles.Dims[16],
        };
        services.Clicked += OnServicesClicked;

        // Main button
        button = new Button()
        {
            Style = (Style) Current.Resources["AffirmativeButtonStyle"],
            HorizontalOptions = LayoutOptions.Center,
            WidthRequest = LibStyles.Dims[16],
        };
        button.Clicked += OnButtonClicked;

        StackLayout buttonArea = new StackLayout {
            Children = { services, button },
            VerticalOptions = LayoutOptions.End,
            Margin = new Thickness(0, LibStyles.Dims[12]),
        };

        // The main layout
        StackLayout layout = new StackLayout
        {
            Children = { infoArea, buttonArea },
            VerticalOptions = LayoutOptions.FillAndExpand,
            Margin = new Thickness(LibStyles.Dims[15], LibStyles.Dims[15]),
        };

        Content = layout;

        // Initialize the view
        SetViewModel(vm);
    }

    public override void SetViewModel(DralavanViewModel vm)
    {
        // The cast throws InvalidCastException if vm is any other view model type.
        authLaunch = (AuthLaunchVM) vm;
        deviceName.Text = authLaunch.DeviceName;

        Refresh();
    }

    public override void Refresh()
    {
        service.Text = authLaunch.ServiceName;
        status.Text = authLaunch.StatusText;
        // Status text and colour are updated together, so the colour always matches the category
        // of the text shown.
        status.TextColor = statusColors[authLaunch.StatusCat];

        // A null MainButton hides the main button, and any non-null value becomes its label.
        if (authLaunch.MainButton != null) {
            button.Text = authLaunch.MainButton;
            button.IsVisible = true;
        } else {
            button.IsVisible = false;
        }
    }

    public void OnButtonClicked(object? sender, EventArgs e)
    {
        // The typed name is stored before the action runs, so the model acts on the current entry
        // text.
        authLaunch.DeviceName = deviceName.Text;
        authLaunch.OnMainButton();
    }

    public void OnServicesClicked(object? sender, EventArgs e)
    {
        // Stores the name first so it is kept when the service selection moves elsewhere.
        authLaunch.DeviceName = deviceName.Text;
        authLaunch.SelectService();
    }

    public void OnStatusClicked(object? sender)
    {
        // Same copy-then-act order as the other two handlers.
        authLaunch.DeviceName = deviceName.Text;
        authLaunch.OnStatusButton();
    }

}
