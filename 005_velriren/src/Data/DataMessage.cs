using VelriRen.Data.Model;

namespace VelriRen.Data
{
    public class DataMessage
    {
        public readonly string Address;
        public readonly int Id;
        public readonly IDataNode Data;

        public DataMessage(string address, int id, IDataNode data = null)
        {
            Address = address;
            Id = id;
            Data = data;
        }

        /// <summary>
        /// Each call wraps Data in a new BasicHandle; Data is null when the constructor got none.
        /// </summary>
        public IDataHandle GetDataHandle()
        {
            return new BasicHandle(Data);
        }

    }

    // A lightweight model def, where data nodes are not included. Use for publication of a model
    // identifying information but not the actual data model.
    public class DataMessageDef
    {
        public readonly string Address;
        public readonly int Id;
        public readonly MetaGroupNode MetaData;

        public DataMessageDef(string addr, int id, MetaGroupNode meta = null)
        {
            Address = addr;
            Id = id;
            MetaData = meta;
        }
    }

}
