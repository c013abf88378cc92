/*
 * Shows the view item's label as a single text label with Dims[11] spacing above and below. It is
 * styled as small text for minimal, large text for expansive, and body text for any other render
 * size.
 */
namespace VelriRen.XF.Adapters
{
    using System.Collections.Generic;
    using VelriRen.UI;
    using Xamarin.Forms;

    public class LabelAdapter : XamAdapter
    {
        public LabelAdapter(ViewItem im)
            :base(im)
        {}
        
        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            Label lbl = new Label
            {
                Text = viewItem.Label,
                Margin = new Thickness(0, LibStyles.Dims[11], 0, LibStyles.Dims[11])
            };

            if (viewItem.RenderSize == ViewItem.RENDERSIZE_MINIMAL)
            {
                lbl.Style = (Style)res["SmallTextStyle"];
            }
            else if (viewItem.RenderSize == ViewItem.RENDERSIZE_EXPANSIVE)
            {
                lbl.Style = (Style)res["LargeTextStyle"];
            }
            else
            {
                lbl.Style = (Style)res["BodyTextStyle"];
            }

            return new List<View> { lbl };
        }
    }
}
