namespace VelriRen.UI.Model
{
    /// <summary>
    /// Static text in a form: its Label, shown in the size of its RenderSize.
    /// </summary>
    public class LabelItem : ViewItem
    {
        /// <summary>
        /// Adds nothing to ViewItem; id and data path go to base.
        /// </summary>
        public LabelItem(string id = null, string dataPath = null) : base(id, dataPath)
        {
        }
    }
}
