/*
 * Menu entry that either opens a view or sends a message, sorted by Order. A MenuList parent
 * handles its clicks.
 */
using System;

using VelriRen.App;
using VelriRen.Data;

namespace VelriRen.UI.Model
{

    public class MenuItem : ActionItem, IComparable<MenuItem>
    {
        private int status = 0;
        /// <summary>
        /// A count of -1 and a status of 0 are the values before anything sets them.
        /// </summary>
        private int count = -1;

        public MenuItem() : base(null, null, null)
        {}

        public MenuItem(string label, string viewId, ViewMode mode) : base(null,null,null)
        {
            Label = label;
            ViewId = viewId;
            ViewMode = mode;
        }

        public string Icon { get; set; }
        public int Order { get; set; }

        public string ViewId { get; set; }

        public int AccessLevel { get; set; }

        public int Status { get { return status; } set { status = value; } }

        public int Count { get { return count; } set { count = value; } }

        public ViewMode ViewMode { get; set; } = ViewMode.STACK_STACK;


        public int CompareTo(MenuItem other)
        {
            // Sorts ascending by Order, and entries with equal Order compare as equal.
            return Order.CompareTo(other.Order);
        }

        public override void OnClick()
        {
            // A MenuList parent decides between sending a message and opening a view; without one,
            // only an item with a message falls back to ActionItem's click.
            MenuList ml = Parent as MenuList;
            if (ml != null)
                ml.OnItemClicked(this);
            else if (Message != null)
                base.OnClick();
        }
    }
}
