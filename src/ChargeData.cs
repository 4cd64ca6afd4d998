namespace ChargeMaster3
{
	/// <summary>
	/// State shared by the main window and the screens: the charge parameters and system settings
	/// of the two channels, and the flags that drive the timer1 request sequence.
	/// </summary>
	public static class ChargeData
	{
		//charge parameters, per channel
		public static int[] Type = new int[2];             //电池类型, index into advEndV/advCutV
		public static int[] Mode = new int[2];             //充电模式
		/// <summary>
		/// Starts at 1, the lowest value of the Cells sliders.
		/// </summary>
		public static int[] Cells = new int[2] { 1, 1 };   //单元数
		/// <summary>
		/// The charge screen stores its 0.1 A slider steps times 100, so slider value 20 is held as
		/// 2000 mA.
		/// </summary>
		public static int[] Cur = new int[2];              //充电电流 mA
		public static int[] dCur = new int[2];             //放电电流 mA
		public static int[] Cycle_Count = new int[2];
		public static int[] Cycle_Delay = new int[2];
		public static int[] Cycle_Mode = new int[2];
		public static int[] RPeak_Count = new int[2];
		public static int[] Caps = new int[2];
		public static int[] Peak_Sense = new int[2];
		public static int[] Cut_Volt = new int[2];
		public static int[] End_Volt = new int[2];
		public static int advTrick;
		public static int advCycway;
		/// <summary>
		/// Seven entries, one per battery type of the charge screen and in its order; Type indexes
		/// them.
		/// </summary>
		public static int[] advEndV = new int[7];          //per-cell end voltage mV by battery type
		public static int[] advCutV = new int[7];          //per-cell cut voltage mV by battery type

		//system settings, per channel
		public static int[] Sys_bKeyBeep = new int[2];
		public static int[] Sys_bBuzzer = new int[2];
		public static int[] Sys_bCapCut = new int[2];
		public static int[] Sys_bTimeCut = new int[2];
		public static int[] Sys_bTempCut = new int[2];
		public static int[] Sys_tUnit = new int[2];
		public static int[] Sys_CutCap = new int[2];       //mAh
		public static int[] Sys_CutTime = new int[2];      //minutes
		public static int[] Sys_CutTem = new int[2];       //℃
		public static int[] Sys_RestTime = new int[2];
		public static int[] Sys_DC_Min = new int[2];
		public static int[] Sys_NiMH_Sense = new int[2];
		public static int[] Sys_NiCD_Sense = new int[2];
		public static int[] Sys_AC_Power = new int[2];

		//charger state
		public static int[] bWork = new int[2];            //work state, >=128 error
		/// <summary>
		/// Seven cells per channel, as the charge screen has seven cell labels per channel.
		/// </summary>
		public static int[,] vCell = new int[2, 7];        //cell voltages mV
		public static bool[] bcharge = new bool[2];        //channel started from the charge screen

		//link and request sequence
		public static bool DeviceFounded = false;
		public static bool dataReceived = false;
		/// <summary>
		/// The system screen sets 2 to read the status and then the machine ID, and 3 to read the
		/// settings again; it clears soldId first.
		/// </summary>
		public static int sendCmdStatus = 0;
		public static int soldId = 0;
		/// <summary>
		/// Start clears this; Stop sets it again only once neither channel charges.
		/// </summary>
		public static bool getStatusFlag = false;
		public static bool writeSetingValue = false;

		//firmware update
		public static bool updating = false;
		public static bool onChargeLock = false;
		public static bool waitAck2 = false;
		public static string update_ok_version = "";
	}
}
