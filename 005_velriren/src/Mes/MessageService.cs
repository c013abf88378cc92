using System.Collections.Generic;

using VelriRen.App;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Log;

namespace VelriRen.Mes {
/// <summary>
/// The MessageService receives messages (source and code), selects boxes and builds UserMessages via database and system lookup, and sends back responses 
/// </summary>
public class MessageService : IAppService {

	private List<MessageBox> boxes;

	private Logger log;

	private IModelHandle stateReg, configHandle;

	private DatabaseManager database;

	private INotifManager notifManager;

	private DialogQueue dialogQueue;

	/// <summary>
	/// Set on GUI shown and cleared on GUI hidden; passed to handlers so ActiveWhen can choose.
	/// </summary>
	internal bool Foreground;


	public string Name => "Message";
	
	public MetaGroupNode ConfigDef => null;
	
	
	public MessageService () => boxes = new List<MessageBox>();


	public void SetNotifManager (INotifManager nm) => notifManager = nm;


	public void AddBox (MessageBox mb)
	{
		// Boxes need the service to read Foreground when reloading stored messages.
		mb.Service = this;
		boxes.Add(mb);
	}


	public void OnStart (Logger l, IModelHandle stateHandle, IModelHandle config)
	{
		log = l;
		stateReg = stateHandle;
		configHandle = config;
		DralavanApp app = DralavanApp.GetDralavanApp();
		dialogQueue = new DialogQueue(this, app.GetViewManager());

		IList<DatabaseTable> tstores = new List<DatabaseTable>();
		// Handler IDs run from 1 across all boxes, so each is unique in the service and
		// FindBox(int) finds one box.
		int hid = 0;

		// All box state nodes are added within one transaction on the state model.
		stateReg.StartTransaction();

		foreach (MessageBox mb in boxes) {
			DataGroupNode bgr;
			if (mb.store != null) {
				tstores.Add(mb.store);
				bgr = new ObjectNode(mb.store, mb.Name);
			} else {
				bgr = new DataGroupNode(mb.Name, null);
			}
			if (mb.Handlers != null) {
				foreach (MessageHandler h in mb.Handlers) {
					hid++;
					h.ID = hid;
					DialogHandler dh = h as DialogHandler;
					if (dh != null) {
						dh.queue = dialogQueue;
						bgr.AddNode(new DataGroupNode("dialog", new List<IDataNode>() { new DataValueNode("id", hid) }));
						// A dialog handler gets only a dialog node and skips the notification
						// check.
						continue;
					}
					NotifHandler nh = h as NotifHandler;
					if (nh != null) {
						nh.manager = notifManager;
						bgr.AddNode(new DataGroupNode("notif", new List<IDataNode>() { new DataValueNode("id", hid) }));
					}
				}
			}
			stateReg.AddNode(bgr);
		}

		stateReg.CommitTransaction();

		if (tstores.Count > 0) {
			// A database is only created when at least one box has a store.
			database = new DatabaseManager(FLog.GetLogger(l.name+".db"));
			// DBInit detects addition and drops indexed earlier, so must come before MessageTable.OnStart()
			database.RunTransaction(new DBInit(tstores));
			foreach (DatabaseTable ms in tstores) {
				ms.OnStart(database);
			}
		}
		// The notification manager is set up before boxes reload, so stored messages can reach
		// notification handlers.
		if (notifManager != null) {
			notifManager.Init(l, stateReg);
		}
		// Reloading comes last, after every store has received the database in OnStart.
		foreach (MessageBox mb in boxes) {
			mb.LoadActive();
		}
	}


	public void OnExit ()
	{
		foreach (MessageBox mb in boxes) {
			// Stores are stopped before the database transactions are removed.
			if (mb.store != null)
				mb.store.OnStop();
		}
		stateReg = null;
		configHandle = null;
		database?.RemoveTransactions();
		database = null;
		dialogQueue = null;
	}


	public void OnGuiShown ()
	{
		log.Debug("MessageService OnGuiShown");
		dialogQueue?.OnGuiShown();
		notifManager?.CheckStatus();
		Foreground = true;
	}


	public void OnGuiHidden ()
	{
		log.Debug("MessageService OnGuiHidden");
		Foreground = false;
	}


	public bool RequestPermissions () => false;


	public void OnPermissionResult (string[] permissions, bool[] granted) { }


	private MessageBox FindBox (string name)
	{
		foreach (MessageBox mb in boxes) {
			if (mb.Name == name)
				return mb;
		}
		return null;
	}


	private MessageBox FindBox (int handlerId)
	{
		foreach (MessageBox mb in boxes) {
			if (mb.Handlers != null) {
				foreach (MessageHandler h in mb.Handlers) {
					if (h.ID == handlerId)
						return mb;
				}
			}
		}
		return null;
	}


	/// <summary>
	/// Add message, via local database or other means; assigns a new message ID
	/// </summary>
	/// <param name="mes"></param>
	public void AddMessage (UserMessage mes)
	{
		// Before OnStart or after OnExit there is no config, so the message is silently dropped.
		if (configHandle == null)
			return;
		int id = configHandle.GetInt("totalCount", 0) + 1;
		// The counter wraps before int.MaxValue, so a stored 2147483646 yields ID 1 instead of
		// 2147483647, and the next +1 never overflows.
		if (id == int.MaxValue) {
			id = 1;
		}
		mes.ID = id;
		// The new count is committed before any box sees the message, so IDs are not reused after
		// a restart.
		configHandle.StartTransaction();
		configHandle.SetValue("totalCount", id);
		configHandle.CommitTransaction();

		log.Info("Adding message with ID #", null, id);

		bool ok = false;
		// Boxes are tried in the order they were added, and only the first one that accepts gets
		// the message.
		for (int mm = 0; !ok && mm < boxes.Count; mm++) {
			ok = boxes[mm].Offer(mes, Foreground);
			if (ok)
				log.Info("Message # taken by box $", boxes[mm].Name, id);
		}
	}


	/// <summary>
	/// Respond to acknowledge of a message, send optional data response
	/// </summary>
	/// <param name="handler"></param>
	/// <param name="mesId"></param>
	/// <param name="respId"></param>
	public void MessageAcked (int handler, int mesId, int respId = -1)
	{
		// Handler IDs are unique across boxes, so the handler ID alone finds the box.
		MessageBox mb = FindBox(handler);
		if (mb != null) {
			log.Info("User acknowledged message # in box $", mb.Name, mesId);
			DataMessage res = mb.Acked(handler, mesId, respId);
			if (res != null) {
				DralavanApp.GetDralavanApp().SendMessage(res, false);
			}
		} else {
			log.Warn("No MessageBox for handler ID #", null, handler);
		}
	}


	/// <summary>
	/// Deactivate all messages in all boxes with a detailed filter
	/// </summary>
	/// <param name="filter"></param>
	public void DeactivateMessage (IUserMesFilter filter)
	{
		foreach (MessageBox mb in boxes) {
			mb.Deactivate(filter);
		}
	}


	/// <summary>
	/// Deactivate all messages in all boxes with a simple match on supplied parameters
	/// </summary>
	/// <param name="module"></param>
	/// <param name="category"></param>
	/// <param name="code"></param>
	public void DeactivateMessage (string module, string category, int code = -1)
	{
		List<IUserMesFilter> filters = new List<IUserMesFilter>();
		if (module != null)
			filters.Add(new MesModuleFilter(module));
		if (category != null)
			filters.Add(new MesCategoryFilter(category));
		// A code of -1 means any code; with no parameters given, nothing is deactivated.
		if (code != -1)
			filters.Add(new MesCodeFilter(code));
		// A single condition is used directly; two or more must all match.
		if (filters.Count == 1) {
			DeactivateMessage(filters[0]);
		} else if (filters.Count > 1) {
			DeactivateMessage(new MesAndFilter(filters));
		}
	}


	/// <summary>
	/// Used by UI to access stores
	/// </summary>
	/// <param name="box"></param>
	/// <returns></returns>
	public IMessageStore GetStore (string box)
	{
		MessageBox mb = FindBox(box);
		if (mb != null)
			return mb.store;
		// An unknown box name returns null.
		log.Warn("No MessageBox with name $", box, 0);
		return null;
	}

}
}
