/*
 * A form page: a view group with an icon that, when picked, asks its parent to make it the current
 * page.
 */
using System.Collections.Generic;

namespace VelriRen.UI.Model
{

    public class FormPage : ViewGroup
    {

        public string Icon { get; set; }

        public FormPage(string id = null, string dataPath = null, IList<ViewItem> items = null) : base(id, dataPath, items)
        {
        }

        public override ViewItem CloneDef(ViewItem vi = null)
        {
            FormPage fp;
            if (vi == null)
                fp = new FormPage(Id, DataPath);
            else
                fp = (FormPage)vi;
            // The icon is copied before the base clone fills in the rest.
            fp.Icon = Icon;
            base.CloneDef(fp);
            return fp;
        }

        public void OnPageSelect()
        {
            // Needs a parent; FormModel's SelectPage looks this id up and makes this page current.
            Parent.SelectPage(Id);
        }
    }
}
