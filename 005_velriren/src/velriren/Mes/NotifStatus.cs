namespace VelriRen.Mes {
	/// <summary>
	/// Status of the device's notifications, kept by the notification manager under /Message/notifManager.
	/// </summary>
	public static class NotifStatus {
		public const int GOOD = 0;
		public const int DISABLED_APP = 1;
	}
}
