/*
 * Lays out a group of child adapters in one vertical StackLayout, under an optional heading and
 * info text taken from the ViewGroup. Children are added with AddChild before CreateImpl runs, and
 * their views are built in that order. The last view of each child gets a bottom margin from that
 * child's GetMargin at the group's render size. Removal and focus requests are passed on to the
 * children.
 */
namespace VelriRen.XF.Adapters
{
    using System.Collections.Generic;
    using VelriRen.UI;
    using VelriRen.UI.Model;
    using Xamarin.Forms;

    public class GroupAdapter : XamAdapter
    {
        protected ViewGroup viewGroup;
        protected List<XamAdapter> content;
        protected StackLayout layout;

        public GroupAdapter(ViewGroup gm)
            :base(gm)
        {
            viewGroup = gm;
            content = new List<XamAdapter>();
        }

        public void AddChild(XamAdapter xa)
        {
            content.Add(xa);
        }

        /// <summary>
        /// Spacing below this adapter inside a group: Dims[12] for minimal, Dims[13] for medium,
        /// Dims[14] for any other render size.
        /// </summary>
        public override double GetMargin(int renderSize)
        {
            if (renderSize == ViewItem.RENDERSIZE_MINIMAL)
            {
                return LibStyles.Dims[12];
            }
            else if (renderSize == ViewItem.RENDERSIZE_MEDIUM)
            {
                return LibStyles.Dims[13];
            }
            return LibStyles.Dims[14];
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };


            if (viewGroup.Label != null)
            {
                Label lbl = new Label
                {
                    Text = viewGroup.Label
                };

                if (viewGroup.RenderSize == ViewItem.RENDERSIZE_EXPANSIVE)
                {
                    lbl.Style = (Style)res["Heading3Style"];
                }
                else
                {
                    lbl.Style = (Style)res["Heading4Style"];
                }

                // The heading keeps its own bottom spacing only when no info label follows it;
                // otherwise the info label supplies that spacing.
                if (viewGroup.Info == null)
                {
                    lbl.Margin = new Thickness(0, 0, 0, LibStyles.Dims[12]);
                }

                layout.Children.Add(lbl);
            }

            if (viewGroup.Info != null)
            {
                Label lbl = new Label();
                lbl.Style = (Style)res["BodyTextStyle"];
                lbl.Text = viewGroup.Info;
                lbl.Margin = new Thickness(0, 0, 0, LibStyles.Dims[12]);
                layout.Children.Add(lbl);
            }

            IList<View> content;

            foreach (XamAdapter xa in this.content)
            {
                // Children are built with a layout space of -1, so any child adapter that tests
                // for a value below 2 builds its compact form.
                content = xa.CreateViews(-1, res);
                if (content.Count > 0)
                {
                    // This replaces any margin the child's last view already had; a child that
                    // returns no views adds no spacing.
                    content[content.Count - 1].Margin = new Thickness(0, 0, 0, xa.GetMargin(viewGroup.RenderSize));
                }

                foreach (View child in content)
                {
                    layout.Children.Add(child);
                }
            }

            return new List<View> { layout };
        }

        /// <summary>
        /// Children are removed before the group itself.
        /// </summary>
        public override void OnRemoved()
        {
            foreach(XamAdapter xa in content)
            {
                xa.OnRemoved();
            }
            base.OnRemoved();
        }

        /// <summary>
        /// Focus goes to the first child, in AddChild order, that accepts it; the result is false
        /// when none does or the group is empty.
        /// </summary>
        public override bool SetFocus()
        {
            foreach (XamAdapter xa in content)
            {
                if (xa.SetFocus())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
