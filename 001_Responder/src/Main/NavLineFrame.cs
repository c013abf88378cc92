using System;
using Xamarin.Forms;
using static Xamarin.Forms.Application;
using VelriRen;
using VelriRen.App;
using VelriRen.XF.Views;

namespace Responder.Main;

/// <summary>
/// Top bar shown above the views. Its content is rebuilt in SetContent from the view mode and exit
/// mode. Refresh does nothing.
/// </summary>
public class NavLineFrame : Frame, IViewGUI
{
    /// <summary>
    /// The bar has no view id of its own.
    /// </summary>
    public string ViewId { get { return null;} }

    // View parts
    private NavLineVM model;

    private StackLayout layout;
    private ImageButton iconView;

    // Tracks whether the app icon is currently being held down.
    private int statusHeld;

    public NavLineFrame() : base()
    {
        // Set up the top-level frame that we draw into

        if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
        {
            // Top padding of 20 on iOS only; other platforms get none.
            Padding = new Thickness(0, 20, 0, 0);
        }
        else
        {
            Padding = 0;
        }

        CornerRadius = 0;
        HasShadow = false;

        // Uses the BackgroundColor key from the app palette, which must be added before the first
        // bar is built.
        BackgroundColor = (Color) Current.Resources["BackgroundColor"];

        // Set up the top-level stack layout

        layout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.FillAndExpand,
        };

        Content = layout;
    }

    // Track when the icon press is held

    private void StatusPressed(object sender, EventArgs e)
    {
        // 0 means not held. Pressing sets 1, each settings click while held adds one, and release
        // sets 0 again.
        statusHeld = 1;
    }

    private void StatusReleased(object sender, EventArgs e)
    {
        statusHeld = 0;
    }

    // Handle a settings button click.  Opens the Settings view unless the icon is held.

    private void SettingsClicked()
    {
        // A settings click while the logo is held does not open Settings.
        if (statusHeld == 0)
        {
            model.ToSettings();
        }
        else
        {
            // Count settings clicks while the icon is held.
            statusHeld++;
        }
    }

    // Derived views to insert on the navline frame, depending on the mode.

    private ImageButton IconView()
    {
        // View with the app icon.  No click action specified.
        ImageButton view = new ImageButton
        {
            Source = "bar_logo.png",
            WidthRequest = LibStyles.Dims[AppStyles.NAV_LOGO_WIDTH],
            HeightRequest = LibStyles.Dims[AppStyles.NAV_LOGO_HEIGHT],
            BackgroundColor = Color.Transparent,
        };
        // Every logo button made here drives statusHeld through press and release.
        view.Pressed += StatusPressed;
        view.Released += StatusReleased;
        return view;
    }

    private View SettingsView()
    {
        // View with the Settings icon and text.  Clicking it shows Settings.
        Label text = new Label
        {
            Style = (Style) Current.Resources["LabelStyle"],
            Text = Strings.session_navbar_settings,
            TextDecorations = TextDecorations.Underline,
            VerticalOptions = LayoutOptions.Center,
            Padding = 0,
        };

        Image image = new Image
        {
            Source = "bar_set.png",
            WidthRequest = LibStyles.Dims[20],
            HeightRequest = LibStyles.Dims[20],
            VerticalOptions = LayoutOptions.Center,
        };

        StackLayout layout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Children = { text, image },
            Spacing = LibStyles.Dims[11],
        };

        ClickableFrame clickable = new ClickableFrame
        {
            Style = (Style) Current.Resources["ClickableAreaStyle"],
            BorderWidth = 0,
            StateFlags =  ClickableFrame.Flags.Button,
            Content = layout,
        };
        // OnClick and the handlers below call into model, so SetViewModel must have run before any
        // click.
        clickable.OnClick += (sender) => { SettingsClicked(); };

        return clickable;
    }

    private View CloseView(string txt)
    {
        // View with the Close icon and given text.  Clicking it closes the view.
        Label text = new Label
        {
            Style = (Style) Current.Resources["LabelStyle"],
            Text = txt,
            TextDecorations = TextDecorations.Underline,
            VerticalOptions = LayoutOptions.Center,
            Padding = 0,
        };

        Image image = new Image
        {
            Source = "bar_close.png",
            WidthRequest = LibStyles.Dims[20],
            HeightRequest = LibStyles.Dims[20],
            VerticalOptions = LayoutOptions.Center,
        };

        StackLayout layout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Children = { text, image },
        };

        ClickableFrame clickable = new ClickableFrame
        {
            Style = (Style) Current.Resources["ClickableAreaStyle"],
            BorderWidth = 0,
            StateFlags =  ClickableFrame.Flags.Button,
            Content = layout,
        };
        clickable.OnClick += (sender) => { model.NavClose() ; };


        return clickable;
    }

    private View BackView()
    {
        // View with the Back icon and text.  Clicking navigates back.
        Image image = new Image
        {
            Source = "bar_back.png",
            WidthRequest = LibStyles.Dims[19],
            HeightRequest = LibStyles.Dims[19],
            VerticalOptions = LayoutOptions.Center,
        };

        Label text = new Label
        {
            Style = (Style) Current.Resources["LabelStyle"],
            Text = LibStrings.common_form_back,
            TextDecorations = TextDecorations.Underline,
            VerticalOptions = LayoutOptions.Center,
            Padding = 0,
        };

        StackLayout layout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Children = { image, text },
        };

        ClickableFrame clickable = new ClickableFrame
        {
            Style = (Style) Current.Resources["ClickableAreaStyle"],
            BorderWidth = 0,
            StateFlags =  ClickableFrame.Flags.Button,
            Content = layout,
        };
        clickable.OnClick += (sender) => { model.NavBack() ; };

        return clickable;
    }

    // Set the view model

    public void SetViewModel(DralavanViewModel vm)
    {
        // The model must be a NavLineVM, or the cast throws.
        model = (NavLineVM) vm;
    }

    // Refresh method.  The work is done in SetContent below.

    public void Refresh() { }

    // Called when we're informed a new view has been shown, replacing the existing one

    public void SetContent(ViewMode mode, ViewExitMode exitMode, string viewId)
    {
        // Clear the nav bar
        layout.Children.Clear();
        // Each call builds the bar from nothing: the old views and their handlers go with the
        // cleared children.
        iconView = null;

        // Overlay and Top take priority: they always show logo and Settings, whatever the exit
        // mode.
        if (mode == ViewMode.Overlay || mode == ViewMode.Top)
        {
            // Overlay and main Top mode have the Settings button at right and app logo at left

            // App logo (no clickable)

            iconView = IconView();
            // The logo keeps a margin on every side here; in the Back layout it has one only on
            // the right.
            iconView.Margin = new Thickness(LibStyles.Dims[12]);
            iconView.HorizontalOptions = LayoutOptions.StartAndExpand;
            layout.Children.Add(iconView);

            // Settings button at right
            View settingsView = SettingsView();
            settingsView.HorizontalOptions = LayoutOptions.End;
            layout.Children.Add(settingsView);

        }
        else if (exitMode == ViewExitMode.Back)
        {
            // Back navigation means we back-navigate to the previous view, with the standard back icon and text

            View backView = BackView();
            backView.HorizontalOptions = LayoutOptions.StartAndExpand;
            layout.Children.Add(backView);

            // Logo icon at right

            iconView = IconView();
            iconView.HorizontalOptions = LayoutOptions.End;
            iconView.VerticalOptions = LayoutOptions.Center;
            iconView.Margin = new Thickness(0, 0, LibStyles.Dims[12], 0);
            layout.Children.Add(iconView);

        }
        else if (exitMode != ViewExitMode.None)
        {
            // App logo at left on Reset, Cancel and all other modes except None

            iconView = IconView();
            iconView.Margin = new Thickness(LibStyles.Dims[12]);
            iconView.HorizontalOptions = LayoutOptions.StartAndExpand;
            layout.Children.Add(iconView);

            // Close or Cancel button at right

            View closeView;
            // Only Close shows the Close text; every other exit mode shows Cancel. Both call
            // NavClose.
            if (exitMode == ViewExitMode.Close)
            {
                closeView = CloseView(LibStrings.common_button_close);
            }
            else
            {
                closeView = CloseView(LibStrings.common_button_cancel);
            }
            closeView.HorizontalOptions = LayoutOptions.End;
            layout.Children.Add(closeView);
        }
    }
}
