/*
 * View model for a menu. It keeps a sorted MenuItem list and pushes it to the attached listener on
 * every change, when the view is shown and on refresh. A press on an item can open a stacked view
 * and send a data message, by item or by label.
 */
using System;
using System.Collections.Generic;
using VelriRen.Data;
using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.App
{
    public class MenuVM : DataViewModel<IList<MenuItem>>
    {
        protected List<MenuItem> items;

        public override bool IsActive => false;

        public MenuVM(ModuleController mc, string id, List<MenuItem> list = null): base(mc, id)
        {
            // The caller's list is kept and sorted in place rather than copied, so later outside
            // changes to it show up here.
            items = list;
            if (items != null)
                items.Sort();
        }

        public void SetItems(List<MenuItem> list)
        {
            items = list;
            items.Sort();
            if (listener != null)
                listener.OnViewData(items);
        }

        /// <summary>
        /// Creates the list on first use. The list is re-sorted after every add, so the listener
        /// always gets items in their sort order.
        /// </summary>
        public void AddItem(MenuItem item)
        {
            if (items == null)
                items = new List<MenuItem>();
            items.Add(item);
            items.Sort();
            if (listener != null)
                listener.OnViewData(items);
        }
 
        public override void OnViewShown(IViewGUI view)
        {
            listener?.OnViewData(items);
        }

        public override void Refresh()
        {
            if (listener != null)
                listener.OnViewData(items);
        }

        /// <summary>
        /// An item with both a ViewId and a Message does both. The view is requested first and then
        /// a message with no payload is sent to the item's address.
        /// </summary>
        public void OnItemPressed(MenuItem mi)
        {
            Controller.Log.Debug("Menu item $ pressed", mi.Label);
            if (mi.ViewId != null)
                Controller.Gui.RequestView(mi.ViewId, ViewMode.STACK_STACK);
            if (mi.Message != null)
                App.SendMessage(new DataMessage(mi.Message.Address, mi.Message.Id, null), false);
        }

        /// <summary>
        /// Only the first item with a matching label is pressed. A missing list is treated as
        /// empty, and an unknown label only logs a warning.
        /// </summary>
        public void OnItemPressed(string itemLabel)
        {
            foreach (var i in items ?? new List<MenuItem>())
            {
                if (i.Label == itemLabel)
                {
                    OnItemPressed(i);
                    return;
                }
            }
            Controller.Log.Warn("No menu item $ found", itemLabel);
        }
    }
}
