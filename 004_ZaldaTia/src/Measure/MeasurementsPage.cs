/*
 * A page that shows one image button per measurement type in a two-column grid. Each button
 * carries its type's MainCode in StyleId. A click sends that code through MeasurementsVM to the
 * controller.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using VelriRen;
using VelriRen.App;
using VelriRen.XF;
using VelriRen.UI;


namespace ZaldaTia.Measure
{
public class MeasurementsPage : DralavanPage
{
	private Grid grid;
	
	public MeasurementsPage( DralavanViewModel vm ) : base( vm )
	{
		Title = HealthStrings.measure_measurements_header;
		
		grid = new Grid()
		{
			ColumnSpacing = LibStyles.Dims[ 11 ],
			RowSpacing = LibStyles.Dims[ 10 ],
			HorizontalOptions = LayoutOptions.Center
		};

		Content = new StackLayout() 
		{ 
			Children = { grid },
			Spacing = LibStyles.Dims[ 10 ]
		};
	}
	
	
	/// <summary>
	/// Clears children, columns and rows first, so calling it again rebuilds the grid instead of
	/// adding to it.
	/// </summary>
	public void SetTypes( IList< MeasurementType > types )
	{
		grid.Children.Clear();
		grid.ColumnDefinitions.Clear();
		grid.RowDefinitions.Clear();

		grid.ColumnDefinitions.Add ( new ColumnDefinition() { Width = new GridLength( 1, GridUnitType.Star ) } );
		grid.ColumnDefinitions.Add ( new ColumnDefinition() { Width = new GridLength( 1, GridUnitType.Star ) } );
		
		// Rounds up so an odd count gets a final half-filled row: 5 types give (5+1)/2 = 3 rows.
		int rcount = ( types.Count + 1 ) / 2;
		for( int i = 0; i < rcount; i++ )
		{
			grid.RowDefinitions.Add( new RowDefinition() { Height = new GridLength( 1, GridUnitType.Auto ) } );
		}
		
		grid.ColumnSpacing = LibStyles.Dims[ 11 ];
		grid.Padding = new Thickness( LibStyles.Dims[ 12 ], LibStyles.Dims[ 12 ] );
		
		for( int i = 0; i < types.Count; i++ )
		{
			Button b = new Button
			{
                TextColor = (Color) Application.Current.Resources[ "LightTextColor" ],
				BackgroundColor = new Color( 0, 0, 0, 0 ),
				Text = types[ i ].Label,
				StyleId = types[ i ].MainCode,
				ImageSource = new FileImageSource() { File = types[ i ].Icon },
				ContentLayout = new Button.ButtonContentLayout( Button.ButtonContentLayout.ImagePosition.Top, LibStyles.Dims[ 11 ] ),
				HorizontalOptions = LayoutOptions.Center
			};
			
			b.Clicked += OnButtonClicked;

			// Fills left to right, then down: index 4 goes to column 4 % 2 = 0, row 4 / 2 = 2.
			grid.Children.Add( b, i % 2, i / 2 );
		}
	}

	
	/// <summary>
	/// StyleId is how a button identifies its type; the page's view model must be a MeasurementsVM,
	/// or the cast throws.
	/// </summary>
	public void OnButtonClicked( object sender, EventArgs e )
	{
		MeasurementsVM myModel = (MeasurementsVM) ViewModel;
        Button b = (Button) sender;
        myModel.TypeSelected( b.StyleId );
	}
	
}
}
