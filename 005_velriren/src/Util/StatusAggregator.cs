using System.Collections.Generic;
using VelriRen.Data;
using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.Util
{
    /// <summary>
    /// Aggregates view status (visible/enabled/valid/active/completed) of subscribed forms and views. 
    /// Only visible paths are aggregated. If any visible path is disabled, then result is also disabled.
    /// If any visible path is valid or completed, then result will be valid or completed also.
    /// Result is active only if all visible paths are active.
    /// Result is used for continue button in flow.
    /// </summary>
    public class StatusAggregator : DataProcessor
    {
        private readonly IList<string> subscrPaths;
        private readonly string resultPath;

        public StatusAggregator(string id, string resultPath) : base(id)
        {
            subscrPaths = new List<string>();
            this.resultPath = resultPath;
        }

        public StatusAggregator(string id, IList<string> subscrPaths, string resultPath) : base(id)
        {
            this.subscrPaths = subscrPaths;
            this.resultPath = resultPath;
        }

        public void AddSubscrPath(string path)
        {
            subscrPaths.Add(path);
        }

        public IList<string> GetSubscrPaths()
        {
            return subscrPaths;
        }

        public override bool Process(IModelHandle data, IDataHandle changed)
        {
            // build aggregation based on states

            byte st;
            // Enabled and Active start set and can only be cleared by paths, so with no visible
            // path the result is Enabled|Active without Visible.
            int def = (int)(UIFlags.Enabled | UIFlags.Active);
            int sum = def;
            bool anyValidActive = false;
            foreach (string path in subscrPaths)
            {
                // A missing path reads 0, which is not visible, so it is ignored. Only the low
                // eight bits of the value are examined.
                st = (byte)data.GetInt(path, 0);

                if ((st & (int)UIFlags.Visible) != 0)
                {   // aggregate only visible states
                    sum |= (int)UIFlags.Visible;
                    
                    // if enabled is 0 then result is also disabled
                    if ((st & (int)UIFlags.Enabled) == 0)
                    {
                        sum &= ~(int)UIFlags.Enabled;
                    }
                    
                    // if any data is valid, result is also valid
                    if ((st & (int)UIFlags.Valid) != 0)
                    {
                        sum |= (int)UIFlags.Valid;
                    }
                    
                    // result is active only if all paths are active
                    if ((st & (int)UIFlags.Active) == 0)
                    {
                        sum &= ~(int)UIFlags.Active;
                    }

                    // if any path is completed then result is completed
                    if ((st & (int)UIFlags.Completed) != 0)
                    {
                        sum |= (int)UIFlags.Completed;
                    }

                    // Example: path A is Visible|Valid|Active and path B is Visible|Enabled. B
                    // clears Active, but A sets this flag, so the result ends as
                    // Visible|Valid|Active.
                    if ((st & (int)UIFlags.Valid) != 0 && (st & (int)UIFlags.Active) != 0)
                    {
                        anyValidActive = true;
                    }
                }
            }

            // special case where a visible form is both valid and active
            if (anyValidActive)
            {
                sum |= (int)UIFlags.Valid;
                sum |= (int)UIFlags.Active;
            }
            
            // store aggregated status
            data.SetValue(resultPath, sum);

            // Always reports success; the result is written even when nothing changed.
            return true;
        }
    }
}
