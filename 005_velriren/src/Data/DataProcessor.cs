/*
 * Runs Process inside a transaction on each data update, committing when it returns true and
 * cancelling otherwise.
 */
using VelriRen.Data;

namespace VelriRen.Data
{
	public abstract class DataProcessor : IDataUpdateSubscriber
	{
		internal IModelHandle modelHandle = null;
		public string Id { get; }

		public DataProcessor(string id)
		{
			Id = id;
		}

		public void OnDataValueUpdate(IModelHandle handle)
		{
			// modelHandle must be set before any update arrives.
			modelHandle.StartTransaction(this, null);
			if (Process(modelHandle, handle))
				modelHandle.CommitTransaction();
			else
				modelHandle.CancelTransaction(); 
		}

		public abstract bool Process(IModelHandle handle, IDataHandle updated);
	}
}
