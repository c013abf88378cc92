/*
 * Slider item bound to a data value, carrying minimum, maximum and middle labels that are copied
 * into clones.
 */
namespace VelriRen.UI.Model
{
    // A Slider - i.e. SeekBar in Android
    public class RangeItem :DataItem
    {
        public RangeItem(string id = null, string dataPath = null) : base(id, dataPath)
        {}

        public override ViewItem CloneDef(ViewItem vi = null)
        {
            RangeItem ri;
            if (vi == null)
                ri = new RangeItem(Id, DataPath);
            else
                ri = (RangeItem)vi;

            base.CloneDef(ri);
            // The labels are copied after the base clone; they are private, so only this class
            // reads or sets them.
            ri.MinLabel = MinLabel;
            ri.MaxLabel = MaxLabel;
            ri.MedLabel = MedLabel;

            return ri;
        }

        private string MinLabel { get; set; }
        private string MaxLabel { get; set; }
        private string MedLabel { get; set; }

    }
}
