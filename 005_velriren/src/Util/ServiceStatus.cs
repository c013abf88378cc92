using VelriRen.Data;

namespace VelriRen.Util
{
    /// <summary>
    /// Maps service status flags (1 on, 2 ok, 4 error, 8 needs user, 16 working)
    /// to a category: 0 off, 1 error (red), 2 pending (yellow), 3 ok (green).
    /// </summary>
    public static class ServiceStatus
    {
        public static int StatusCatFromFlags(byte flags)
        {
            // The order of the checks decides the result. Off wins over error, and error wins over
            // ok: 7 (on, ok, error) gives 1, and 6 (not on) gives 0.
            if ((flags & 1) == 0)
                return 0;
            if ((flags & 4) != 0)
                return 1;
            if ((flags & 2) != 0)
                return 3;
            // On with neither ok nor error gives pending, for example 17 (on, working) gives 2.
            return 2;
        }
    }

    /// <summary>
    /// Status flags of a service kept in a data handle: the flags under valuePath and their
    /// category (ServiceStatus) under catPath, both written on Commit.
    /// </summary>
    public class StatusHandle
    {
        private readonly IDataHandle data;
        private readonly string valuePath;
        private readonly string catPath;

        public int Value { get; set; }

        public StatusHandle(IDataHandle data, string valuePath, string catPath)
        {
            this.data = data;
            this.valuePath = valuePath;
            this.catPath = catPath;
        }

        public bool HasFlag(int flag) => (Value & flag) != 0;

        public void SetFlag(int flag) => Value |= flag;

        public void RemoveFlag(int flag) => Value &= ~flag;

        public void Commit()
        {
            // The flags and their category are written between StartTransaction and
            // CommitTransaction, so they are committed together.
            data.StartTransaction(null, null);
            data.SetValue(valuePath, Value);
            // The cast keeps only the low eight bits of Value, which is where all the flags used
            // by StatusCatFromFlags lie.
            data.SetValue(catPath, ServiceStatus.StatusCatFromFlags((byte)Value));
            data.CommitTransaction();
        }
    }
}
