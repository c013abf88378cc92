/*
 * View model for the measurements page: it holds the page only while the page is visible and
 * passes the selected type code to the owning MeasureController.
 */
using System.Collections.Generic;
using VelriRen.App;
using VelriRen.Log;
using VelriRen.UI;
using VelriRen.XF;


namespace ZaldaTia.Measure
{
	public class MeasurementsVM : DralavanViewModel
	{
		MeasurementsPage page;
		
		
		public MeasurementsVM( ModuleController mc, string id, DralavanViewModel parent = null ) : base( mc, id, parent ) 
		{
		}
		
		
		public override void OnViewShown( IViewGUI view )
		{
			page = (MeasurementsPage) view;
		}
		
		
		public override void OnViewHidden()
		{
			page = null;
		}
		
		
		/// <summary>
		/// Callable only between OnViewShown and OnViewHidden, because page is null outside that
		/// window.
		/// </summary>
		public void SetTypes( IList< MeasurementType > types )
		{
			page.SetTypes( types );
		}
		
		
		/// <summary>
		/// The Boolean returned by MakeObservation is ignored here.
		/// </summary>
		public void TypeSelected( string codingText )
		{
			( (MeasureController) Controller ).MakeObservation( codingText );
		}
	}
}
