namespace VelriRen.Mes {
	/// <summary>
	/// Status of the device's notifications, kept by the notification manager under /Message/notifManager
	/// (the lowest status of the app and its channels: 3 good, 2 a channel setting differs, 1 disabled).
	/// </summary>
	public static class NotifStatus {
		/// <summary>
		/// Higher is better; values between DISABLED_APP and GOOD mean a channel setting differs.
		/// </summary>
		public const int GOOD = 3;
		public const int DISABLED_APP = 1;
	}
}
