/*
 * Callbacks for entering a group, leaving it, and handling each value node.
 */
namespace VelriRen.Data
{
    public interface ITraverser
    {
        bool EnterGroup(IGroupNode node);

        bool ExitGroup(IGroupNode node);

        bool ProcessItem(IValueNode item);
    }
}
