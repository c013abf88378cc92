/*
 * Base for adapters that show a list of tappable ClickableFrame views and track which of them are
 * selected. Subclasses register frames in display order with AddFrame, which subscribes the shared
 * click handler. A click is resolved to the frame's position in that list and passed to the
 * abstract index overload. Selection is kept in selectedIndices as positions, and RefreshSelected
 * copies it onto each frame's Selected flag. Refresh applies visibility, selection and enabled
 * updates by flag, and does nothing once RemoveImpl has set the frame list to null.
 */
namespace VelriRen.XF.Adapters
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using VelriRen.UI;
    using VelriRen.XF.Views;
    using Xamarin.Forms;

    public abstract class FrameListAdapter : XamAdapter
    {
        /// <summary>
        /// Created by the first AddFrame call; a frame's index is its position in this list.
        /// </summary>
        protected IList<ClickableFrame> clickableFrames = null;
        /// <summary>
        /// Positions into clickableFrames; Select never adds the same index twice.
        /// </summary>
        protected IList<int> selectedIndices = new List<int>();
        /// <summary>
        /// Milliseconds that Refresh waits before applying a UIFlags.All refresh.
        /// </summary>
        protected int INIT_REFRESH_DELAY = 50;

        public FrameListAdapter(ViewItem item)
            :base(item)
        {

        }

        protected void AddFrame(ClickableFrame cf)
        {
            if (clickableFrames == null)
            {
                clickableFrames = new List<ClickableFrame>();
            }

            cf.OnClick += OnFrameClicked;
            clickableFrames.Add(cf);
        }

        /// <summary>
        /// Unhooks every frame and clears the selection but keeps the list for new frames, whereas
        /// RemoveImpl sets it to null so that later Refresh calls skip all updates.
        /// </summary>
        protected void ClearFrames()
        {
            selectedIndices.Clear();
            if (clickableFrames != null)
            {
                foreach(ClickableFrame c in clickableFrames)
                {
                    c.OnClick -= OnFrameClicked;
                }
                clickableFrames.Clear();
            }
        }

        protected override void RemoveImpl()
        {
            selectedIndices.Clear();
            if (clickableFrames != null)
            {
                foreach (ClickableFrame c in clickableFrames)
                {
                    c.OnClick -= OnFrameClicked;
                }
                clickableFrames.Clear();
            }
            clickableFrames = null;
        }

        /// <summary>
        /// Views stay visible when there is no view item; otherwise every view in viewImpl follows
        /// the item's Visible state.
        /// </summary>
        protected virtual void RefreshVisible()
        {
            bool vis = true;
            if (viewItem != null)
            {
                vis = viewItem.HasState(UIFlags.Visible);
            }

            foreach(View v in viewImpl)
            {
                v.IsVisible = vis;
            }
        }

        /// <summary>
        /// Sets Selected exactly on the frames whose position is in selectedIndices, so indices {2}
        /// over three frames sets frame 2 and clears frames 0 and 1.
        /// </summary>
        protected virtual void RefreshSelected()
        {
            ClickableFrame cf;
            for (int i = 0; i < clickableFrames.Count; i++)
            {
                cf = clickableFrames[i];
                if (selectedIndices.Contains(i))
                {
                    cf.StateFlags |= ClickableFrame.Flags.Selected;
                }
                else
                {
                    cf.StateFlags &= ~ClickableFrame.Flags.Selected;
                }
            }
        }

        /// <summary>
        /// A frame is enabled when there is no view item or the item has the Enabled state.
        /// </summary>
        protected virtual void RefreshEnabled()
        {
            foreach (ClickableFrame f in clickableFrames)
            {
                if (viewItem == null || viewItem.HasState(UIFlags.Enabled))
                {
                    f.StateFlags |= ClickableFrame.Flags.Enabled;
                }
                else
                {
                    f.StateFlags &= ~ClickableFrame.Flags.Enabled;
                }
            }
        }

        /// <summary>
        /// Because this is async void, callers return before a UIFlags.All refresh completes: it
        /// first awaits the delay and then applies each part whose bit is set in flag. With the
        /// default None, nothing is refreshed.
        /// </summary>
        public override async void Refresh(UIFlags flag = UIFlags.None)
        {
            if (flag == UIFlags.All)
            {
                await Task.Delay(INIT_REFRESH_DELAY);
            }

            if (clickableFrames != null)
            {
                if ((flag & UIFlags.Visible) != 0)
                {
                    RefreshVisible();
                }

                if ((flag & UIFlags.Changed) != 0)
                {
                    RefreshSelected();
                }

                if ((flag & UIFlags.Enabled) != 0)
                {
                    RefreshEnabled();
                }
            }
        }

        protected void Select(ClickableFrame cf, int index)
        {
            cf.StateFlags |= ClickableFrame.Flags.Selected;
            if (!selectedIndices.Contains(index))
            {
                selectedIndices.Add(index);
            }
        }

        /// <summary>
        /// Only the index is removed from the selection; the frame's flag is cleared directly.
        /// </summary>
        protected void Deselect(ClickableFrame cf, int index)
        {
            cf.StateFlags &= ~ClickableFrame.Flags.Selected;
            selectedIndices.Remove(index);
        }

        /// <summary>
        /// Finds the sender by reference; a frame that is not in the list, such as one dropped by
        /// ClearFrames, is ignored.
        /// </summary>
        public virtual void OnFrameClicked(ClickableFrame sender)
        {
            int index = -1;
            for (int i = 0; i < clickableFrames.Count; i++)
            {
                if (sender == clickableFrames[i])
                {
                    index = i;
                    break;
                }
            }

            if (index > -1)
            {
                OnFrameClicked(sender, index);
            }
        }

        protected abstract void OnFrameClicked(ClickableFrame sender, int index);
    }
}
