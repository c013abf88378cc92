using System.Collections.Generic;

using VelriRen.App;
using VelriRen.Log;
using VelriRen.Util;

namespace VelriRen.Mes {
/// <summary>
/// A MessageHandler represents the user interface to accept a @UserMessage: eg, a @Dialog, @Notification, or UI list
/// </summary>
public abstract class MessageHandler {

	/// <summary>
	/// The internal message buffer
	/// </summary>
	protected List<UserMessage> messages;

	/// <summary>
	/// Each handler starts with an empty buffer.
	/// </summary>
	public MessageHandler () => messages = new List<UserMessage>();


	/// <summary>
	/// An ID for this handler; given specific messages; is attached to acknowledge for reply
	/// </summary>
	public int ID { get; internal set; }

	/// <summary>
	/// Conditions to be active; see MessageDelivery
	/// </summary>
	public MessageDelivery ActiveWhen { get; set; } = MessageDelivery.Always;

	/// <summary>
	/// Acknowledge status to set based on pressed button; should be Read or Active (use for transactions)
	/// </summary>
	public UserMessage.MesStatus AckStatus { get; set; } = UserMessage.MesStatus.Read;

	/// <summary>
	/// Filter when deciding which messages to accept
	/// </summary>
	public IUserMesFilter Filter { internal get; set; }

	/// <summary>
	/// Return number of buffered messages
	/// </summary>
	/// <returns></returns>
	public int Count => messages.Count;


	/// <summary>
	/// Check validity and then buffer new message
	/// </summary>
	/// <param name="mes"></param>
	/// <param name="foreground"></param>
	/// <returns></returns>
	public bool Offer (UserMessage mes, bool foreground)
	{
		if (foreground) {
			// ActiveWhen is a flag set, so a handler can accept foreground, background or both.
			if ((ActiveWhen & MessageDelivery.Foreground) == 0)
				return false;
		} else {
			if ((ActiveWhen & MessageDelivery.Background) == 0)
				return false;
		}
		bool match = (Filter == null) || Filter.Matches(mes);
		if (match) {
			messages.Add(mes);
			OnAdded(mes);
		}
		return match;
	}

	/// <summary>
	/// Revoke a message
	/// </summary>
	/// <param name="mesId">Message ID to revoke</param>
	public void Revoke (int mesId)
	{
		int index = GetIndex(mesId);
		if (index > -1) {
			messages.RemoveAt(index);
			OnRevoked(mesId);
		}
	}


	/// <summary>
	/// Acknowledge an OnMessageAction; data will be passed with response
	/// </summary>
	/// <param name="mesId">Message ID or all (-1)</param>
	/// <returns></returns>
	public IList<UserMessage> Acked (int mesId)
	{
		IList<UserMessage> res = null;
		if (mesId == -1) {
			// The whole buffer is handed back and replaced, so the caller gets every message and
			// the handler is left empty.
			res = messages;
			messages = new List<UserMessage>();
			foreach (UserMessage m in res) {
				m.Status = AckStatus;
			}
			// One callback with -1 stands for all removed messages.
			OnRevoked(-1);
		} else {
			// An unknown ID returns null rather than an empty list.
			int i = GetIndex(mesId);
			if (i > -1) {
				res = new List<UserMessage>();
				res.Add(messages[i]);
				messages.RemoveAt(i);
				res[0].Status = AckStatus;
				OnRevoked(mesId);
			}
		}
		return res;
	}


	/// <summary>
	/// Deactivate all messages with a detailed filter
	/// </summary>
	/// <param name="filter"></param>
	public IList<UserMessage> Deactivate (IUserMesFilter filter)
	{
		List<UserMessage> res = new List<UserMessage>();
		// Walking backwards keeps the indices not yet visited valid after RemoveAt.
		for (int a = messages.Count-1; a >= 0; a--) {
			if (filter.Matches(messages[a])) {
				UserMessage temp = messages[a];
				messages.RemoveAt(a);
				// Deactivated messages become Unread, so they stay stored but are no longer shown
				// as active.
				temp.Status = UserMessage.MesStatus.Unread;
				OnRevoked(temp.ID);
				res.Add(temp);
			}
		}
		return res;
	}


	/// <summary>
	/// Callback for specific subclasses
	/// </summary>
	/// <param name="mes"></param>
	protected abstract void OnAdded (UserMessage mes);


	/// <summary>
	/// Callback during Revoke, after message has been removed from list
	/// </summary>
	/// <param name="mesId">Message ID or -1 for all</param>
	protected abstract void OnRevoked (int mesId);


	/// <summary>
	/// Returns the index of the first message with this ID, or -1 when none matches.
	/// </summary>
	protected int GetIndex (int mesId)
	{
		for (int a = 0; a < messages.Count; a++) {
			if (messages[a].ID == mesId)
				return a;
		}
		return -1;
	}
}

}
