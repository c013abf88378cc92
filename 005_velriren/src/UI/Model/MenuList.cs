/*
 * Menu group that keeps its MenuItem children in a second list beside the base items and routes
 * clicks either to a data message or to a view request through Gui. Passing index -1 to the status
 * and state setters applies the change to every entry.
 */
using System;
using System.Collections.Generic;

using VelriRen.App;
using VelriRen.Data;

namespace VelriRen.UI.Model
{
    // Data object for empty views and list views
    public class MenuList : ViewGroup
    {
        public delegate void MenuListener(MenuItem item);

        public event MenuListener OnMenuItemPressed;

        public IViewManager Gui { get; set; }

        public IList<MenuItem> MenuItems { get; private set; } = new List<MenuItem>();

        public string ItemStyle { get; set; } = "NavigateFieldStyle";

        public MenuList(string id = null):base(id, null, null)
        {}

        public override void AddItem(ViewItem item)
        {
            MenuItem mi = item as MenuItem;
            if(mi != null)
                MenuItems.Add(mi);
            base.AddItem(item);
        }

        public void OnItemClicked(int index)
        {
            // Out-of-range indices are ignored silently.
            if (index < 0 || index >= MenuItems.Count)
                return;
            OnItemClicked(MenuItems[index]);
        }

        public void OnItemClicked(MenuItem mi)
        {
            if (mi.Message != null)
            {
                // A message takes precedence over ViewId and is sent as a new DataMessage with the
                // same address and id.
                SendMessage(new DataMessage(mi.Message.Address, mi.Message.Id));
            }
            else if (mi.ViewId != null)
            {
                // With no Gui set, a view-only item does nothing.
                Gui?.RequestView(mi.ViewId, mi.ViewMode);
            }
        }

        // Set visual state constants for items (SUCCESS, INFO, WARN, ALERT)
        public void SetStatus(int index, int status)
        {
            // -1 sets every menu item; any other index must be within MenuItems.
            if (index == -1)
            {
                for (int i = 0; i < MenuItems.Count; i++)
                    MenuItems[i].Status = status;
            }
            else
                MenuItems[index].Status = status;
        }

        public void SetViewState(int index, UIFlags value)
        {
            if (index == -1)
            {
                for (int i = 0; i < items.Count; i++)
                    items[i].SetState(value);
            }
            else
                items[index].SetState(value);
            // The adapter refreshes once, with the changed flag, after all items are updated.
            guiAdapter?.Refresh(value);
        }

        public void RemoveViewState(int index, UIFlags value)
        {
            if (index == -1)
            {
                for (int i = 0; i < items.Count; i++)
                    items[i].RemoveState(value);
            }
            else
                items[index].RemoveState(value);
            guiAdapter?.Refresh(value);

        }

    }
}
