namespace VelriRen.Util
{
    /// <summary>
    /// To help out creating common events on Android and iOS, this interface corresponds
    /// to events we expect to be able to create in platform code.
    /// </summary>
    public interface IEvent
    {
        /// <summary>
        /// Start and stop are separate calls, with no ordering set by this interface.
        /// </summary>
        System.DateTime GetTimeStart();

        System.DateTime GetTimeStop();
    }
}
