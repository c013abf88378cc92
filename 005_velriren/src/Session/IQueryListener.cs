using VelriRen.App;

namespace VelriRen.Session
{
    /// <summary>
    /// Interface for receiving data from an async query
    /// </summary>
    public interface IQueryListener<T> : ITransactionListener
    {
        /// <summary>
        /// T is the query data type, e.g. List&lt;UserMessage&gt; in IMessageStore.GetAll.
        /// </summary>
        void OnQueryData(string name, T data);
    }
}
