/*
 * Builds the message list page and its row cell. The page shows either the list or an empty-state
 * label, a tap on a row, and a clear button. Taps and clearing go to the MesListVM that the page
 * was built with. OnViewData decides which of the list and the label is visible. Each MesCell
 * binds to the Event, Module and TimeString properties of a UserMessage.
 */
using System.Collections.Generic;

using Xamarin.Forms;

using VelriRen.App;
using VelriRen.XF;

namespace VelriRen.Mes
{
    public class MesListPage : TopBarPage, IDataView<List<UserMessage>>
    {
        private MesListVM model;

        private ListView listView;
     
        private Label emptyLabel;
        

        public MesListPage(DralavanViewModel vm)
            : base(vm)
        {
            // Cast so that taps and clearing can call MesListVM methods.
            model = vm as MesListVM;
            
            Label titleLabel = new Label()
            {
                Text = LibStrings.mesbox_list_title,
                Style = (Style)Application.Current.Resources["Heading3Style"],
                Margin = new Thickness(0, 0, 0, LibStyles.Dims[11])
            };

            // Both this label and the list start hidden, so neither appears until the first
            // OnViewData call.
            emptyLabel = new Label()
            {
                Style = (Style)Application.Current.Resources["LargeTextStyle"],
                Text = LibStrings.mesbox_list_empty,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, LibStyles.Dims[13]),
                IsVisible = false
            };
            
            listView = new ListView()
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                RowHeight = -1,
                ItemTemplate = new DataTemplate(typeof(MesCell)),
                IsVisible = false
            };
            listView.ItemTapped += OnItemClicked;

            // Two equal columns with the clear button in column 1, so the button fills the right
            // half and the left half stays empty.
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowSpacing = 0;
            grid.ColumnSpacing = LibStyles.Dims[10];
            grid.VerticalOptions = LayoutOptions.End;
            grid.HorizontalOptions = LayoutOptions.FillAndExpand;

            Button clearButton = new Button()
            {
                Text = LibStrings.mesbox_list_clear,
                Style = (Style)Application.Current.Resources["NegativeButtonStyle"],
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            clearButton.Clicked += (sender, args) => OnClear();
            grid.Children.Add(clearButton, 1, 0);

            StackLayout layout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(LibStyles.Dims[15], 0, LibStyles.Dims[15], LibStyles.Dims[11])
            };
            layout.Children.Add(titleLabel);
            layout.Children.Add(emptyLabel);
            layout.Children.Add(listView);
            layout.Children.Add(grid);

            AddChildView(layout);
        }


        public void OnItemClicked(object sender, ItemTappedEventArgs e)
        {
            UserMessage mes = e.Item as UserMessage;
            // Clears the selection so the tapped row does not stay highlighted after the message
            // is opened.
            listView.SelectedItem = null;
            model.SelectMessage(mes);
        }


        public void OnViewData(List<UserMessage> data)
        {
            // A null or empty list shows the empty label. ItemsSource is not replaced then, so the
            // previous rows are only hidden.
            if (data == null || data.Count == 0)
            {
                listView.IsVisible = false;
                emptyLabel.IsVisible = true;
            }
            else
            {
                listView.ItemsSource = data;
                listView.IsVisible = true;
                emptyLabel.IsVisible = false;
            }
        }

        public void OnViewStatus(int status, bool active)
        {
        }


        public void OnClear()
        {
            model.ClearDatabase();
        }
    }


    public class MesCell : ViewCell
    {
        public MesCell()
        {
            Label contLabel = new Label()
            {
                Style = (Style)Application.Current.Resources["SmallTextStyle"]
            };

            // Bound to Event, the message subject, shown on the first line of each row.
            contLabel.SetBinding(Label.TextProperty, "Event");

            Label modLabel = new Label()
            {
                Style = (Style)Application.Current.Resources["MicroTextStyle"]
            };
            modLabel.SetBinding(Label.TextProperty, "Module");

            Label timeLabel = new Label()
            {
                Style = (Style)Application.Current.Resources["MicroTextStyle"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // Time is pushed to the right end of the second line by EndAndExpand, opposite the
            // module name.
            timeLabel.SetBinding(Label.TextProperty, "TimeString");

            StackLayout subLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            subLayout.Children.Add(modLabel);
            subLayout.Children.Add(timeLabel);
            subLayout.Orientation = StackOrientation.Horizontal;

            StackLayout topLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, LibStyles.Dims[10])
            };
            topLayout.Children.Add(contLabel);
            topLayout.Children.Add(subLayout);
            
            View = topLayout;
        }
    }
}
