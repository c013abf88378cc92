/*
 * Shows a ChoiceItem's options as a vertical list of tappable frames, one per choice label, under
 * an optional heading. Selection state lives in the inherited selectedIndices and clickableFrames.
 * Refresh reloads it from the model when the Changed flag is set. Tap handling updates the frames,
 * then reports the change to the model as a pair of select and deselect indices.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using VelriRen.XF.Views;
using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.XF.Adapters
{
    public class ChoiceListAdapter : FrameListAdapter
    {
        protected ChoiceItem model;

        public static readonly string SELECTED_IMAGE = "selected.png";

        public ChoiceListAdapter(ChoiceItem item) : base(item)
        {
            model = item;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            IList<View> result = new List<View>();

            View eh = CreateLabel(res);
            if (eh != null)
            {
                result.Add(eh);
            }

            IList<string> labels = model.GetChoiceLabels();
            foreach (string s in labels)
            {
                Label l = new Label
                {
                    Text = s,
                    Style = (Style)res["ListTextStyle"],
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                };

                ClickableFrame f = new ClickableFrame
                {
                    Style = (Style)res["ListItemStyle"],
                    PressedColor = (Color)res["DarkPressedColor"],
                    CornerRadius = (float)LibStyles.Dims[26],
                    HasShadow = false,
                    Padding = LibStyles.Dims[11],
                    Content = l
                };

                // AddFrame registers the frame with the base list adapter before the frame is
                // returned for display.
                AddFrame(f);

                result.Add(f);
            }

            return result;
        }

        public override void Refresh(UIFlags flag = UIFlags.None)
        {
            if ((flag & UIFlags.Changed) != 0)
            {
                IList<int> sel = model.GetSelected();
                // A null selection from the model leaves the current indices untouched.
                if (sel != null)
                {
                    selectedIndices = sel;
                }
            }
            base.Refresh(flag);
        }

        /// <summary>
        /// Whichever side did not change is reported as -1. Example, single choice with index 2
        /// selected and 4 tapped: frame 2 is deselected, frame 4 selected, and
        /// OnSelectionChanged(4, 2) is called. Tapping the selected 4 again gives (-1, 4).
        /// </summary>
        protected override void OnFrameClicked(ClickableFrame sender, int index)
        {
            int select = -1;
            int deselect = -1;

            if ((sender.StateFlags & ClickableFrame.Flags.Selected) != 0)
            {
                Deselect(sender, index);
                deselect = index;
            } else
            {
                // In single-choice mode the one existing selection is cleared first, so at most
                // one frame stays selected; multi-choice only adds to the selection.
                if (!model.MultiChoice)
                {
                    if (selectedIndices.Count == 1)
                    {
                        deselect = selectedIndices[0];
                        ClickableFrame dClick = clickableFrames[deselect];
                        Deselect(dClick, deselect);
                    }
                }
                Select(sender, index);
                select = index;
            }

            if (select != -1 || deselect != -1)
            { 
                model.OnSelectionChanged(select, deselect); 
            }
        }
    }
}
