namespace VelriRen.Data
{
    /// <summary>
    /// Used for buffered notification of when certain model handle path is updated/modified
    /// </summary>
    public interface IDataUpdateSubscriber
    {
        /// <summary>
        /// Receives the modified handle, queued earlier through IModelHandle.SetModified.
        /// </summary>
        void OnDataValueUpdate(IModelHandle handle);
    }
}
