using Xamarin.Forms;
using VelriRen.Log;
using VelriRen.Data;
using VelriRen.Mes;
using PeldeVan.Fhir;

namespace Responder
{
	/// <summary>
	/// Implements NotifHandler for Responder app.
	/// </summary>
	public class RespNotifHandler : NotifHandler
	{
		/// <summary>
		/// Instantiate the NotifHandler
		/// </summary>
		public RespNotifHandler() : base()
		{}

		protected override void OnAdded(UserMessage mes)
		{
			// IconFile is cleared for each message so a previous icon never carries over to one
			// without an icon key.
			IconFile = null;
			if (mes.Data != null)
			{
                IValueNode n = mes.Data.GetValueNode(NotificationProtocol.KEY_ICON);
				if (n != null)
				{
					IconFile = n.GetString()+".png";
				}
			}
			base.OnAdded(mes);
		}
	}
}
