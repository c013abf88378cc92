/*
 * Data item that adds nothing to DataItem; it passes 0 as the third base argument.
 */
using VelriRen.Data.Node;
using VelriRen.Log;

namespace VelriRen.UI.Model
{
    public class TimespanItem : DataItem
    {
        public TimespanItem(string id = null, string dataPath = null) : base(id, dataPath, 0)
        {
        }
    }
}
