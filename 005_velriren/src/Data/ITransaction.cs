using VelriRen.Log;

namespace VelriRen.Data
{
    /// <summary>
    /// Common shared assumption is that updates runs on a background thread,
    /// possibly using synchronized consumable queues.
    /// </summary>
    public interface ITransaction
    {
        /// <summary>
        /// log defaults to null, so a transaction can run without a Logger.
        /// </summary>
        TransactionResult Execute(Logger log = null);
    }

    public enum TransactionResult
    {
        /// <summary>
        /// NONE is the first member, so it is 0 and the default.
        /// </summary>
        NONE, VALUE, NODE
    }
}
