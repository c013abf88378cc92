/*
 * Renders a range item only as its label; no input control is created, and both removal and
 * refresh do nothing.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using VelriRen.XF.Views;

using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.XF.Adapters {
    /// <summary>
    /// Implementation of the Xamarin.Forms Range UI element
    /// </summary>
    public class RangeAdapter : InputAdapter {

        // Reference of data model
        private RangeItem model;

        public RangeAdapter(RangeItem item) : base(item) {
            model = item;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res) {

            IList<View> views = new List<View>();

            // Create a label
            View lbl = CreateLabel(res);
            // When CreateLabel returns null, the adapter contributes an empty view list.
            if (lbl != null) {
                views.Add(lbl);
            }

            return views;
        }

        /// <summary>
        /// Nothing to release, because no field holds a created view.
        /// </summary>
        protected override void RemoveImpl() {
        }

        public override void Refresh(UIFlags flag = UIFlags.None) {
        }
    }
}
