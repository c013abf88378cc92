using System;

using VelriRen.Data;
using VelriRen.Util;
using VelriRen.Log;

namespace VelriRen.Mes {
/// <summary>
/// A UserMessage wraps LogEvent and adds an ID and a MesStatus; <see cref="UserMessage.Status"/>; used to indicate an event that requires action from the user
/// </summary>
public class UserMessage : LogEvent {

	/// <summary>
	/// Low priority, for information
	/// </summary>
	public const int PRI_LOW = 2;

	/// <summary>
	/// Medium priority for action
	/// </summary>
	public const int PRI_MED = 4;

	/// <summary>
	/// High priority for action
	/// </summary>
	public const int PRI_HIGH = 6;

	/// <summary>
	/// Special high priority, requiring attention/response
	/// </summary>
	public const int PRI_MAX = 7;


	/// <summary>
	/// NEW and Pristine share values with Active and Unread, so a switch cannot list both names of
	/// a pair, and ToString may return either name.
	/// </summary>
	public enum MesStatus {
		/// <summary>
		/// Active state, most are removed from disk, error info from module is retained if available
		/// </summary>
		Active = 0,

		/// <summary>
		/// Acknowledged, unavailable in lists and active notifs/dialogs, can be updated/replaced by new status or removed
		/// </summary>
		Unread = 1,

		/// <summary>
		/// Read, available in lists, after revoked from active notif/dialog, can be updated/removed
		/// </summary>
		Read = 2,

		// Names used by the Android head: a new message is active, an untouched (not yet read) one unread
		NEW = Active,
		Pristine = Unread
	}


	/// <summary>
	/// Unique ID during database session for updates or revokes
	/// </summary>
	public int ID { get; set; }


	/// <summary>
	/// Current status
	/// </summary>
	public MesStatus Status { get; set; }


	/// <summary>
	/// Node- or text serialized form of data (DataMessage.Data) potentially attached to this message (eg. for TransactionDialog); the receiver must acknowledge ReadWrite or transaction
	/// </summary>
	public IGroupNode Data { get; set; }


	/// <summary>
	/// Text serialized form of data (DataMessage.Data)
	/// </summary>
	public string DataStr { get; set; }


	/// <summary>
	/// A pretty formatted local time string of this message's timestamp
	/// </summary>
	public string TimeString {
		get {
			// Timestamp holds UTC ticks; the zero offset marks it as UTC before converting to
			// device time. A 12:00 UTC stamp on a UTC+2 device reads 14:00:00, day first.
			DateTimeOffset dto = new DateTimeOffset(Timestamp, TimeSpan.Zero);
			return dto.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
		}
	}


	/// <summary>
	/// Only this constructor and the full one stamp the current UTC time; the others leave
	/// Timestamp to the base.
	/// </summary>
	public UserMessage () => Timestamp = DateTime.UtcNow.Ticks;

	public UserMessage (LogEvent levent) : base(levent) { }

	public UserMessage (string message) : base(message) { }

	/// <summary>
	/// Full constructor for a generic event (not from Logger); current time is automatically selected
	/// </summary>
	/// <param name="module">Sending module name</param>
	/// <param name="priority">Used for importance in notification systems and timeouts</param>
	/// <param name="error">Is this an error or a potential problem</param>
	/// <param name="category">Mainly for limiting queries</param>
	/// <param name="evnt">The disambiguating event name; without lookup the formatted string is this event plus cat for lc, content, code, and exception</param>
	/// <param name="content">Typically additional information to code</param>
	/// <param name="code">If set, the state of user lookup is stored, for display in a dialog or for attaching text and sending a message back</param>
	/// <param name="ex">Rare in a transmitted event</param>
	public UserMessage (string module, int priority, bool error, string category, string evnt, string content = null, int code = 0, Exception ex = null) :
		base(timestamp: DateTime.UtcNow.Ticks, module, priority, error, category, evnt, content, code, ex) { }

}
}
