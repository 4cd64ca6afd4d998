namespace ChargeMaster3
{
	/// <summary>
	/// The connected charger's identity, as its machine-ID reply gives it.
	/// </summary>
	public static class Machine_info
	{
		public static string core_type;
		public static int upgrade_type;
		public static bool is_encrypt;
		public static int customer_id;
		public static int language_id;
		public static float software_version;
		public static int hardware_version;
		public static int reserved;
		public static int checksum;
		public static string machine_id;
	}
}
