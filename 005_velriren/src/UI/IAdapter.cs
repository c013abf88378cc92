namespace VelriRen.UI
{
    /// <summary>
    /// An adapter encapsulates the functionality surrounding a UI element/component
    /// </summary>
    public interface IAdapter
    {
        /// <summary>
        /// flag defaults to UIFlags.None, which is 0; flags combine with |.
        /// </summary>
        void Refresh(UIFlags flag = UIFlags.None);

        void OnRemoved();

        bool SetFocus();
    }
}
