/*
 * Builds the deployment picker page: a heading, an instruction label, a selectable deployment list
 * and a busy indicator, above a grid holding an input for the custom deployment URL and Cancel and
 * Connect buttons. The view model pushes data through OnViewData and busy state through
 * OnViewStatus. List clicks only toggle the Connect button. Pressing Connect copies the typed URL
 * into the custom entry before asking the view model to select the highlighted index.
 */
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using VelriRen;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.XF;
using VelriRen.XF.Adapters;
using VelriRen.XF.Views;

namespace ZaldaTia.Session
{
  public class DeploymentsPage : TopBarPage, IDataView<IList<Deployment>>
  {
    /// <summary>
    /// Same object as the view model passed to the constructor, cast to the deployments model.
    /// </summary>
    private DeploymentsVM model;

    private Label instr;
    private DynamicListAdapter<Deployment> listView;
    private ActivityIndicator actInd;
    private Entry input;
    private Button buttonCancel;
    private Button buttonOk;


    public DeploymentsPage(DralavanViewModel vm) : base (vm)
    {
      model = (DeploymentsVM)vm;

      Label titleLabel = new Label
      {
        Style = (Style)Application.Current.Resources["Heading3Style"],
        Text = HealthStrings.session_deploy_select,
        Margin = new Thickness(0, LibStyles.Dims[11], 0, 0)
      };

      instr = new Label
      {
        Style = (Style)Application.Current.Resources["BodyTextStyle"],
        Text = HealthStrings.session_deploy_instr,
        Margin = new Thickness(0, 0, 0, LibStyles.Dims[12])
      };

      // List items are created by DeplFrame, and clicks go to OnSelectionChanged.
      listView = new DynamicListAdapter<Deployment>();
      listView.MarkSelect = true;
      listView.Scroll = true;
      listView.Indicator = false;

      listView.CreateItem += DeplFrame;
      listView.OnItemClicked += OnSelectionChanged;
      // Only the first view returned is placed in the layout.
      IList<View> Lists = listView.CreateViews(1, Application.Current.Resources);

      actInd = new ActivityIndicator
      {
        Style = (Style)Application.Current.Resources["ActIndStyle"],
        IsRunning = true
      };

      StackLayout slay = new StackLayout();
      slay.Children.Add(titleLabel);
      slay.Children.Add(instr);
      slay.Children.Add(Lists[0]);
      slay.Children.Add(actInd);
      slay.VerticalOptions = LayoutOptions.FillAndExpand;
      slay.Margin = new Thickness(LibStyles.Dims[15], 0);
      AddChildView(slay);

      // Layout of buttons and input
      Grid rowlay = new Grid();
      // Three rows sized to their content and two equal columns. The label and the entry span both
      // columns, while the buttons share the last row side by side.
      rowlay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
      rowlay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
      rowlay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
      rowlay.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      rowlay.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      rowlay.RowSpacing = LibStyles.Dims[10];
      rowlay.ColumnSpacing = LibStyles.Dims[12];
      rowlay.VerticalOptions = LayoutOptions.End;
      rowlay.HorizontalOptions = LayoutOptions.FillAndExpand;
      rowlay.Margin = new Thickness(LibStyles.Dims[15], LibStyles.Dims[10], LibStyles.Dims[15], LibStyles.Dims[12]);
      AddChildView(rowlay);

      Label inlabel = new Label
      {
        Style = (Style)Application.Current.Resources["InputLabelStyle"],
        Text = HealthStrings.session_deploy_custprov,
      };
      rowlay.Children.Add(inlabel, 0, 0);
      Grid.SetColumnSpan(inlabel, 2);

      input = new DralavanEntry
      {
        Style = (Style)Application.Current.Resources["InputStyle"],
        Margin = new Thickness(0, 0, 0, LibStyles.Dims[12]),
        HorizontalOptions = LayoutOptions.FillAndExpand
      };
      rowlay.Children.Add(input, 0, 1);
      Grid.SetColumnSpan(input, 2);

      buttonCancel = new Button
      {
        Style = (Style)Application.Current.Resources["NegativeButtonStyle"],
        Text = LibStrings.common_button_cancel
      };
      // Cancel closes through the view model with false.
      buttonCancel.Clicked += (o, e) => model.Close(false);
      rowlay.Children.Add(buttonCancel, 0, 2);

      buttonOk = new Button
      {
        Style = (Style)Application.Current.Resources["AffirmativeButtonStyle"],
        Text = HealthStrings.session_deploy_connect
      };
      buttonOk.Clicked += OnButtonClicked;
      rowlay.Children.Add(buttonOk, 1, 2);
    }


    /// <summary>
    /// Item factory for the list: one clickable frame per deployment, showing its FullName.
    /// </summary>
    private ClickableFrame DeplFrame(Deployment d)
    {
      Label l = new Label
      {
        Text = d.FullName,
        Style = (Style)Application.Current.Resources["ListTextStyle"],
        HorizontalOptions = LayoutOptions.StartAndExpand
      };

      ClickableFrame f = new ClickableFrame
      {
        Style = (Style)Application.Current.Resources["ListItemStyle"],
        PressedColor = (Color)Application.Current.Resources["DarkPressedColor"],
        CornerRadius = (float)LibStyles.Dims[26],
        HasShadow = false,
        Padding = LibStyles.Dims[11],
        Content = l
      };
      return f;
    }


    /// <summary>
    /// The argument is not read; the list, the custom URL and the current URL all come from the
    /// view model. The entry text is refilled from the custom deployment on every call.
    /// </summary>
    public void OnViewData(IList<Deployment> d)
    {
      input.Text = model.Custom.Url;
      int posCurr = -1;
      IList<Deployment> deplList = model.Deployments;
      listView.SetData(deplList);
      // If several entries share the current URL, the last one is selected. With no match, nothing
      // is highlighted and Connect stays disabled.
      for (int i = 0; i < deplList.Count; ++i)
      {
        if (deplList[i].Url == model.CurrentUrl)
          posCurr = i;
      }
      if (posCurr > -1)
        listView.SetSelection(posCurr);
      buttonOk.IsEnabled = (posCurr != -1);
    }


    public void OnViewStatus(int status, bool active)
    {
      if (active)
      {
        instr.Text = HealthStrings.session_deploy_waiting;
        actInd.IsVisible = true;
      }
      else
      {
        // An empty list after loading replaces the instruction with the error text.
        if (model.Deployments.Count == 0)
          instr.Text = HealthStrings.session_deploy_error;
        else instr.Text = HealthStrings.session_deploy_instr;
        actInd.IsVisible = false;
      }

      // Status 0 disables Cancel and any other value enables it; DeploymentsVM passes 3.
      if (status == 0)
      {
        buttonCancel.IsEnabled = false;
      }
      else
      {
        buttonCancel.IsEnabled = true;
      }
    }


    public void OnSelectionChanged(int selected)
    {
      // A selection index of -1 means nothing is selected.
      buttonOk.IsEnabled = (selected > -1);
    }


    public void OnButtonClicked(object sender, System.EventArgs e)
    {
      int n = listView.GetSelection();
      // Nothing happens when no row is selected.
      if (n > -1)
      {
        // The typed URL is stored on the custom entry before selection, so choosing the custom
        // entry connects with whatever is in the field, and DeploymentList.SelectDeployment
        // persists it.
        model.Custom.Url = input.Text;
        model.SelectDeployment(n);
      }
    }
  }
}
