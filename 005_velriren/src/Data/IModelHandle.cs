using System;

namespace VelriRen.Data
{
    /// <summary>
    /// Descriptor for a data subtree that is read into internal model form, either
    /// partially or as a full copy. It also allows to read and writhe back to the
    /// persistence layer, which can be of different physical forms.
    /// </summary>
    public interface IModelHandle : IDataHandle
    {
        /// <summary>
        /// Retrieve a handle to another part of the data tree. This method will
        /// possibly attempt to load this subtree from the persistence layer.
        ///
        /// The path is expected to be fully qualified, at the very least it is
        /// expected to start at the "/" root of the data tree.
        /// </summary>
        IModelHandle GetModelHandle(string path, DataNodeType createNode = DataNodeType.NONE);

        /// <summary>
        /// Handles left in place stay held; ClearModelHandles notes they otherwise hang around
        /// forever.
        /// </summary>
        void RemoveModelHandle(IModelHandle handle);

        /// <summary>
        /// Subscribers are queued by SetModified and notified on a later commit, not at once.
        /// </summary>
        void AddSubscription(IDataUpdateSubscriber sub);

        /// <summary>
        /// subPath and pred default to null, so only path and the subscriber are required.
        /// </summary>
        void AddSubscription(String path, IDataUpdateSubscriber sub, string subPath = null, string pred = null);

        void RemoveSubscription(IDataUpdateSubscriber sub);

        /// <summary>
        /// Mark this model handle or the data node found with optional path as
        /// modified, this will also put any registered IDataHandleSubscriber in a
        /// queue for notification on a future commit
        /// </summary>
        void SetModified(String path = null, IDataUpdateSubscriber owner = null);

        /// <summary>
        /// Clear any pending model handles. Should be done when session ends, as
        /// these otherwise wil hang around forever.
        /// </summary>
        void ClearModelHandles();

        void DisableHandle();
    }
}
