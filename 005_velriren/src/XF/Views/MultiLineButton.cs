/*
 * A Button subclass that adds no members or behaviour of its own.
 */
using Xamarin.Forms;

namespace VelriRen.XF.Views
{
    public class MultiLineButton : Button
    {
        public MultiLineButton()
        {
        }
    }
}
