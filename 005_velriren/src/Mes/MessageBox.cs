using System.Collections.Generic;

using VelriRen.App;
using VelriRen.Data;
using VelriRen.Log;
using VelriRen.Session;
using VelriRen.Util;

namespace VelriRen.Mes {
/// <summary>
/// MessageBox receives and distributes messages with custom filters and handlers (dialogs, notifications, status lists)
/// </summary>
public class MessageBox : IQueryListener<List<UserMessage>>, ITransactionListener {

	/// <summary>
	/// The MessageService owning this box
	/// </summary>
	internal MessageService Service;

	/// <summary>
	/// The store for passive messages in this box
	/// </summary>
	internal DatabaseTable store;

	/// <summary>
	/// The box name, generated from store
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// General filter set by MessageService when adding new messages
	/// </summary>
	public IUserMesFilter Filter { internal get; set; }

	/// <summary>
	/// MessageStore associated with this box, only active messages can be passive
	/// </summary>
	public DatabaseTable Store { set { store = value; Name = store.Name; } }

	/// <summary>
	/// List of MessageHandlers associated with this box
	/// </summary>
	public IList<MessageHandler> Handlers { internal get; set; }

	/// <summary>
	/// A specific address the reply should go to, overriding message and response Address and ID
	/// </summary>
	public string ReplyAddress { internal get; set; }

	/// <summary>
	/// A specific ID the reply should get, overriding message and response ID
	/// </summary>
	public int ReplyId { internal get; set; }

	public MessageBox () { }


	// Passive load
	public void LoadActive ()
	{
		// Both a store and handlers are needed: stored active messages are only reloaded to be
		// shown again.
		if (store != null && Handlers != null) {
			store.GetActive(this);
		}
	}


	// Passive callback
	public void OnQueryData (string name, List<UserMessage> data)
	{
		if (data != null && data.Count > 0) {
			// Every stored message goes to every handler, which may still reject it by its
			// ActiveWhen or Filter.
			foreach (MessageHandler h in Handlers) {
				foreach (UserMessage m in data) {
					h.Offer(m, Service.Foreground);
				}
			}
		}
	}


	public void OnTransactionStatus (string name, int status) { }


	/// <summary>
	/// Offer a new message to box, checked against <see cref="Filter"/>
	/// </summary>
	/// <param name="mes"></param>
	/// <param name="foreground"></param>
	/// <returns></returns>
	public bool Offer (UserMessage mes, bool foreground)
	{
		bool match = (Filter == null) || Filter.Matches(mes);
		if (match) {
			// With no handler to show it, an Active message would never be acknowledged, so it is
			// stored as Unread instead.
			if (Handlers == null && mes.Status == UserMessage.MesStatus.Active) {
				mes.Status = UserMessage.MesStatus.Unread;
			}
			// The message is stored before handlers see it, whether or not any handler accepts it.
			store?.Add(mes);
			if (mes.Status == UserMessage.MesStatus.Active && Handlers != null) {
				foreach (MessageHandler h in Handlers) {
					h.Offer(mes, foreground);
				}
			}
			// A filter match counts as taken even without store or handlers, which ends the search
			// over later boxes.
			return true;
		}
		return false;
	}


	/// <summary>
	/// Revoke this message from handlers
	/// </summary>
	/// <param name="mesId"></param>
	protected void Revoke (int mesId)
	{
		// Only called from Acked after a handler was found, so Handlers is not null here.
		foreach (MessageHandler h in Handlers) {
			h.Revoke(mesId);
		}
	}


	/// <summary>
	/// Acknowledge a user message; if data was requested, return acknowledge data
	/// </summary>
	/// <param name="handlerId">The ID of the handler that posted this message</param>
	/// <param name="mesId">The User message ID</param>
	/// <param name="respId">Going with the request ID; otherwise -1</param>
	/// <returns></returns>
	public DataMessage Acked (int handlerId, int mesId, int respId = -1)
	{
		MessageHandler handler = null;
		if (Handlers != null) {
			foreach (MessageHandler h in Handlers) {
				if (h.ID == handlerId) {
					handler = h;
					break;
				}
			}
		}
		if (handler == null)
			return null;

		IList<UserMessage> res = handler.Acked(mesId);
		if (res != null && res.Count > 0) {
			IList<UserMessage> temp = new List<UserMessage>();
			foreach (UserMessage m in res) {
				// Relies on the enum order: statuses after Active, such as Read, leave every
				// handler and are saved; an AckStatus of Active keeps them shown.
				if (m.Status > UserMessage.MesStatus.Active) {
					Revoke(m.ID);
					temp.Add(m);
				}
			}
			if (store != null && temp.Count > 0) {
				store.UpdateStatus(temp);
			}
			// The last acknowledged message supplies the reply data, which matters when all were
			// acknowledged with -1.
			UserMessage rm = res[res.Count - 1];
			// A request ID takes precedence over the message's own Code as the reply ID.
			if (respId > -1) {
				if (ReplyAddress != null) {
					return new DataMessage(ReplyAddress, respId, rm.Data);
				} else {
					return new DataMessage(rm.Module, respId, rm.Data);
				}
			} else {
				if (ReplyAddress != null) {
					return new DataMessage(ReplyAddress, ReplyId, rm.Data);
				}
				// Without a reply address, a reply needs both a module and a nonzero code;
				// otherwise none is sent.
				if (rm.Module != null && rm.Code != 0) {
					return new DataMessage(rm.Module, rm.Code, rm.Data);
				}
			}
		}
		return null;
	}


	/// <summary>
	/// Deactivate messages matching a detailed filter
	/// </summary>
	/// <param name="filter"></param>
	public void Deactivate (IUserMesFilter filter)
	{
		if (Handlers == null)
			return;
		for (int a = 0; a < Handlers.Count; a++) {
			IList<UserMessage> res = Handlers[a].Deactivate(filter);
			// Each handler returns the messages it removed, already set to Unread.
			if (res.Count > 0) {
				store?.UpdateStatus(res);
				// Handlers from a onward drop the same IDs; revoking on handler a finds nothing
				// and does no harm.
				for (int r = a; r < Handlers.Count; r++) {
					foreach (UserMessage m in res) {
						Handlers[r].Revoke(m.ID);
					}
				}
			}
		}
	}

}
}
