using System.Threading.Tasks;

using Xamarin.Forms;
using VelriRen.App;
using VelriRen.Log;

namespace VelriRen.XF {

	/** A queued navigation operation of the PageManager, executed on the page shown when it runs. */
	internal abstract class ViewOperation {

		/** The page on screen when the operation runs. */
		internal DralavanPage Page { get; set; }

		/** The view model that resolved to the one shown. */
		internal DralavanViewModel Owner { get; set; }

		/// <summary>
		/// Operations animate unless told otherwise.
		/// </summary>
		internal bool Animated { get; set; } = true;

		internal abstract void Log(Logger l);

		/// <summary>
		/// Failures are returned as an error LogEvent for the manager to log. navPage is null when
		/// no stack exists.
		/// </summary>
		internal abstract Task<LogEvent> Execute(PageManager pm, NavigationPage navPage);
	}
}
