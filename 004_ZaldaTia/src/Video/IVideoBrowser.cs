using System.Threading.Tasks;

namespace ZaldaTia.Video
{
    /// <summary>
    /// Meeting states. Their integer values follow the declared order, starting with Planned as 0.
    /// </summary>
    public enum VideoState
    {
        Planned,
        InProgress,
        Finished
    }

    public interface IVideoBrowser
    {
        /// <summary>
        /// This should open the url ina external application (eg. webbrowser)
        /// returns false in case platform specific openUrl is not found
        /// </summary>
        Task<bool> OpenUrl(string url);
    }
}
