using VelriRen.Data;
using Xamarin.Forms;

namespace VelriRen.UI.Model
{
    /// <summary>
    /// PageValid may run many times per page: once per element as each is validated, then once for
    /// the whole page.
    /// </summary>
    public interface IFormAdapter : IAdapter
    {
        /// <summary>
        /// Sets the outermost page of the form containing all elements that should be 
        /// rendered
        /// </summary>
        /// <param name="page"></param>
        void SetPage(ViewGroup page);

        /// <summary>
        /// Should be called whenever an element is validated, and once fully validated
        /// for the whole page. This allow us to check if the overall page is to be
        /// considered valid for whatever UI logic when commuting with the form host.
        /// </summary>
        /// <param name="valid"></param>
        void PageValid(bool valid);
    }
}
