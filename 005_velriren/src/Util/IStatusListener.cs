namespace VelriRen.Util
{
    /// <summary>
    /// An interface for receiving a status update
    /// </summary>
    public interface IStatusListener
    {
        /// <summary>
        /// status is a plain int; no named values are defined for it here.
        /// </summary>
        void OnStatusUpdate(int status);
    }
}
