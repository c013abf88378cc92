/*
 * Lays out a group with tighter spacing. After the base group builds its views, the layout's
 * spacing and the group margin both take LibStyles.Dims[10].
 */
using System.Collections.Generic;
using VelriRen.UI.Model;
using Xamarin.Forms;

namespace VelriRen.XF.Adapters
{
    /// <summary>
    /// A minimal group: its items as compact label/value rows.
    /// </summary>
    public class TableAdapter : GroupAdapter
    {
        public TableAdapter(ViewGroup gm) : base(gm)
        {
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            IList<View> views = base.CreateImpl(layoutSpace, res);
            layout.Spacing = LibStyles.Dims[10];
            return views;
        }

        public override double GetMargin(int renderSize)
        {
            return LibStyles.Dims[10];
        }
    }
}
