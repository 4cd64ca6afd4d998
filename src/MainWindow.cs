/*
 * Runs the main window of a desktop tool that talks to a two-slot charger over USB HID. It hosts
 * the charge, system, program and help pages in one panel, polls the device, shows its replies,
 * and writes new firmware to it. Timer1 (500 ms) sends requests built by Send_USB_CMD.
 * usb_OnDataRecieved copies each reply into inPacket and sets ChargeData.dataReceived; timer2 (200
 * ms) then dispatches that reply by command byte to the Get_* parsers, which fill ChargeData,
 * Machine_info and the page controls. A firmware update starts when the system page hands over hex
 * text: ConvertToBin builds an image, UFirmware resets the update state, and timer3 (80 ms) steps
 * through information, start, block and result requests, waiting for a reply to each one except
 * the code packets.
 */
using System;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;


namespace ChargeMaster3
{
	/// <summary>
	/// Borderless form. The left-hand labels act as page tabs, and the constructor wires the events
	/// of the three child pages and of the USB port.
	/// </summary>
	public class MainWindow : Form
	{
		
		/// <summary>
		/// Single send buffer reused by every request builder. Each builder writes 0 into byte 0
		/// and refreshes only the bytes it sets. The ack checks that compare against outPacket rely
		/// on it still holding the last request sent.
		/// </summary>
		byte[] outPacket = new byte[65];
		/// <summary>
		/// Holds the latest received report. usb_OnDataRecieved copies only its first 33 bytes, and
		/// timer2 and timer3 both read it once ChargeData.dataReceived is set.
		/// </summary>
		byte[] inPacket = new byte[65];
		/// <summary>
		/// Firmware image sent during an update. sysForm_myupdatafirme replaces it with the
		/// 131072-byte array from ConvertToBin, where index 0 stands for address 0x08004000.
		/// </summary>
		byte[] BinBuffer = new byte[65536];
		private IContainer components;
		
	    /// <summary>
	    /// Two 0xFF bytes close each framed charger command, after its checksum.
	    /// </summary>
	    public const byte DATA_END1 = 0xff;
	    public const byte DATA_END2 = 0xff;
	    /// <summary>
	    /// Command codes placed in byte 3 of a framed request. The replies that timer2 parses carry
	    /// the same codes in byte 1.
	    /// </summary>
	    public const byte CMD_PHONE_TO_MCU_START_CHARGER = 0x05;
	    public const byte CMD_PHONE_TO_MCU_STOP_CHARGER = 0xfe;
	    public const byte CMD_PHONE_TO_MCU_SYSTEM_SET_SAVE = 0x11;
	    public const byte CMD_PHONE_TO_MCU_TAKE_DATA = 0x55;
	    public const byte CMD_PHONE_TO_MCU_SYSTEM_FEED = 0x5a;

	    public const byte CMD_PHONE_TO_MCU_STATUS_FEED = 0x5f;
	    public const byte CMD_PHONE_TO_MCU_EN_BUZZ = 0x80;
	    public const byte product_ID = 0x00;
	    public const byte CHAGE_MOVDATA_ST = 0x04;
	    public const byte CHAGE_MOVCMD_ST = 0x02;
	    public const byte CHAGE_MOVSYS_ST = 0x05;
	    /// <summary>
	    /// UART_DATA_START goes into byte 1 of every framed request. It also marks the framed
	    /// machine-ID reply in timer2.
	    /// </summary>
	    public const byte UART_DATA_START = 0x0f;
	    public const byte SEND_DATA_ST = 0x04;
	    /// <summary>
	    /// UFirmware sends CMD_USB_UPDATE once to open an update. The exchange that follows uses
	    /// REQENUM values instead.
	    /// </summary>
	    public const byte CMD_USB_UPDATE = 0x88;
	    public const byte CMD_PHONE_TO_MCU_MACHINE_ID = 0x57;
	    /// <summary>
	    /// Exactly one of these four flags is true after any page switch. The hover handlers leave
	    /// the image of the page on show alone.
	    /// </summary>
	    private bool ChargeMainChecked = true;//详细数据显示窗口可控制标志
		private bool SystemMainChecked = false;
		private bool ProgramMainChecked = false;
		private bool HelpMainChecked = false;
	   	/// <summary>
	   	/// The four pages are created once and kept for the life of the form. Switching pages only
	   	/// moves one of them into panel_Main, so their control values survive.
	   	/// </summary>
	   	private ChargeWindow chgForm=new ChargeWindow();
		private SystemWindow sysForm=new SystemWindow();
		private ProgramWindow proForm=new ProgramWindow();
		private HelpWindow helpForm=new HelpWindow();	
		
		private Label label_Logo;
		private Label label_usbstate;
		private Label label_ChargeMain;
		private Label label_SystemMain;
		private Label label_ProgramMain; 
		private Label label_HelpMain;
		private Label label_FormMini;
		private Label label_FormClose;
		private Label label_Title;
		private Label label_MachineType;
		private Panel panel_Main;
        
        /// <summary>
        /// Per-slot readings from the last TAKE_DATA reply, indexed by byte 2 of that reply:
        /// seconds, millivolts, milliamps, mAh, and temperature times ten.
        /// </summary>
        private int[] work_time = new int[2];//工作时间
        private int[] Voltage = new int[2];//充电电压
		private int[] Current = new int[2];//充电电流
        private int[] Caps = new int[2];//充电容量
		
		private int[] Batt_Tem = new int[2];//电池温度
		/// <summary>
		/// Window location and screen cursor position captured at mouse-down. MainWindow_MouseMove
		/// adds the cursor's travel since then to formPoint.
		/// </summary>
		private Point formPoint;//窗体位置
		
		private Point mousePoint;	


		/// <summary>
		/// Startdispaly turns on plotting for a slot once its time reads 1, and a stop clears it.
		/// disTime is the x value given to the curve, lastTime the previous time reading, and
		/// advTime the sum of earlier runs. Together they let a time count that restarts still plot
		/// forward.
		/// </summary>
		private bool[] Startdispaly=new bool[2];             //开始显示计数
		private int[] disTime=new int[2];                   //显示时间
		private int[] advTime=new int[2];
		private int[] lastTime=new int[2];                  //用于延拓		
	
		/// <summary>
		/// timer1 sends status and data requests, timer2 handles replies, and timer3 runs the
		/// firmware update. The constructor sets their intervals.
		/// </summary>
		private Timer timer1;
		private Timer timer2;
		private Timer timer3;
		
		/// <summary>
		/// HID port object. Its events are hooked in the constructor, and it is given the window
		/// handle in OnHandleCreated and every window message in WndProc.
		/// </summary>
		private UsbLibrary.UsbHidPort usb;
		
		
		/// <summary>
		/// Counts received replies. UFirmware resets it, and timer3 checks it at the 150th warm-up
		/// tick and resets it there when it is not 5.
		/// </summary>
		private int packet_counter=0;
		
		/// <summary>
		/// max_add is the image length in bytes, rounded up to a multiple of 1024 by ConvertToBin.
		/// The start request, block sizes, checksum loop and progress percentage all use it.
		/// </summary>
		private int max_add; //固件大小
		private bool FileLoaded=false;//固件已加载
		
		
		/// <summary>
		/// addSend is the index of the next image byte to send and also the progress numerator.
		/// timerCounter counts timer3 ticks spent waiting for a reply.
		/// </summary>
		private int addSend=0;
		private int timerCounter = 0;
	
		

		/// <summary>
		/// State of the current block. vectorStart is set when the device accepts the block's
		/// start_vector request. vectorBytesSended counts the block's bytes sent so far, and vector
		/// is the image offset where the block begins.
		/// </summary>
		private bool vectorStart = false;
		private int vectorBytesSended = 0;
		private int vector = 0;
		
		/// <summary>
		/// 32-bit sum of every image byte, padding included, sent in the start request. The largest
		/// accepted image gives at most 114688 × 255 = 29245440, well inside uint.
		/// </summary>
		private uint checkSum = 0;
		
		private bool check_Machin_Data=false;
		
		/// <summary>
		/// Request codes of the update exchange, sent in byte 1: get_information 0, start_updata 1,
		/// start_vector 2, send_code 3, get_result 4, execute_application 5. The field request
		/// holds the code whose reply is awaited.
		/// </summary>
		private enum REQENUM
		{
			get_information,
			start_updata,
			start_vector,
			send_code,
			get_result,
			execute_application
		}
	
		/// <summary>
		/// Steps of timer3's update. checkAck advances the first two steps. timer3 itself leaves
		/// send_code once outCodeDate reports the image sent, and moves from check_result to finsh
		/// after the result reply.
		/// </summary>
		private enum UPDATAENUM
		{
			get_device_infomation,
			start_updata,
			send_code,
			check_result,
			finsh
		}

		/// <summary>
		/// UFirmware puts this back to the first step before each update.
		/// </summary>
		private UPDATAENUM updataStep = UPDATAENUM.get_device_infomation;
		
		private REQENUM request;
		/// <summary>
		/// Length of the current block, set by outVectorStart and sent in that request.
		/// </summary>
		private int vectorBytes;
		/// <summary>
		/// Ticks left in the pause after a block's last packet. The next block's start request
		/// waits until this reaches zero.
		/// </summary>
		private int vectorDelay = 0;
		/// <summary>
		/// Warm-up counter for timer3. It climbs to 300 and stays there, and UFirmware resets it to
		/// 0.
		/// </summary>
		private int start_update = 0;



		/// <summary>
		/// Error texts indexed by errNo - 1. A work state of 128 or more gives errNo = state - 127,
		/// so state 130 shows the third entry.
		/// </summary>
		private static string[]  error_str_B6DUO=new string[14]{
				            																        "   Input Low!   ",  			//输入电压过低声音",
				 						    												         "  Input High!   ",  			//输入电压过高
				 																		         "Connection Break",  			//充电线连接断线
				 									    										 "Cell Connector! ",  			//电芯接线不正确或未接电芯接头
				 									 		    								 "Check Main Port ",  			//请检查电源输入端口
				 														     					 " Capacity Cut   ",  			//容量截至
				 												         					     "   Time Cut     ",  			//时间截至
				 													     						 "Int.Temperature ",  			//内部探针高温截至
				 														    					 "Batt.Temperature",  			//电池包高温截至
				 									     											 "   Over Load!   ",  			//过载
				 													     							 "Battery Reverse ",  			//电池极性接反异常
				 												        							 " No need charge ",  			//无需充电
				 											          								 "Battery was full",  			//电池已满
				 											     									 "  Other Error   "   			//其它错误
									         									};
		
		/// <summary>
		/// timer1's handshake. waitAck is set when a request goes out and cleared by the reply
		/// parsers that timer2 calls. timeout counts timer1 ticks since that request, and a count
		/// of five gives up on it.
		/// </summary>
		private bool waitAck=false;
		private int timeout = 0;
		
		/// <summary>
		/// Builds the controls, sets up the USB port and its events, hooks the page events, shows
		/// the charge page, and fills ChargeData with defaults for both slots. No timer is started
		/// here, so nothing is sent until a device arrives.
		/// </summary>
		public MainWindow()
		{

			InitializeComponent();
			
			usb = new UsbLibrary.UsbHidPort() ;
			
			// usbSendConnectData writes the same ID pair again before it calls CheckDevicePresent.
			usb.ProductId = 0x0001;
			usb.VendorId = 0x0000;

			usb.OnSpecifiedDeviceArrived += new System.EventHandler(this.usb_OnSpecifiedDeviceArrived);
			usb.OnSpecifiedDeviceRemoved += new System.EventHandler(this.usb_OnSpecifiedDeviceRemoved);

			usb.OnDeviceArrived += new System.EventHandler(this.usb_OnDeviceArrived) ; 
			usb.OnDeviceRemoved += new System.EventHandler(this.usb_OnDeviceRemoved) ;
			usb.OnDataRecieved += new UsbLibrary.DataRecievedEventHandler (this.usb_OnDataRecieved);
			usb.OnDataSend += new System.EventHandler(this.usb_OnDataSend);	
			
				
			 // Page events land in the handlers below: a start or stop from the charge page, a
			 // timer start and a firmware hex from the system page, and a program choice from the
			 // program page.
			 chgForm.StartStopCharge+= new StartCharge(this.chgForm_StartStopCharge);
			 
			 sysForm.StartTimer1+=new StartMinFormTimer(this.sysForm_StartTimer1);
			 sysForm.myupdatafirme+=new UpdataFirme(this.sysForm_myupdatafirme);
			 
			 proForm.programslect += new ProgramStatrt(this.proForm_programslect);

			 // The charge page is shown at start, matching ChargeMainChecked = true and the
			 // ChargeMain_02 image set in InitializeComponent.
			 panel_Main.Controls.Clear();
			 chgForm.TopLevel = false;
			 this.panel_Main.Controls.Add(chgForm);
			 chgForm.Show();
			//charge
			for(int i=0;i<2;i++)
		    {
			   // Defaults for both slots. Send_USB_CMD sends Cur and dCur as two bytes each, and
			   // proForm_programslect divides them by 100 for its sliders, so 100 shows as 1.
			   ChargeData.Type[i] = 0;//电池类型
			   ChargeData.Mode[i] = 0;//充电模式
			   ChargeData.Cur[i] = 100;
			   ChargeData.dCur[i] = 100;//循环放电电流
			   ChargeData.Cycle_Count[i] = 1;//循环次数
			   ChargeData.Cycle_Delay[i] = 10;
			   ChargeData.Cycle_Mode[i] = 0;
			   ChargeData.RPeak_Count[i]= 1;
			   ChargeData.Caps[i] = 5000;
			   ChargeData.Peak_Sense[i] = 4;//-dv检测电压
			   ChargeData.Cut_Volt[i] = 3200;
			   ChargeData.End_Volt[i] = 4200;
		    }
		  
		   ChargeData.advTrick = 0;
		   // Per-cell end and cut-off voltages, indexed by battery type 0 to 6. Send_USB_CMD
		   // multiplies a slot type's entry by its cell count, and resets advEndV[6] to 2400 when
		   // it is above 2450.
		   ChargeData.advEndV[0] = 4200;
		   ChargeData.advEndV[1] = 3600;
		   ChargeData.advEndV[2] = 4100;
		   ChargeData.advEndV[3] = 4350;
		   ChargeData.advEndV[4] = 1800;
		   ChargeData.advEndV[5] = 1800;
		   ChargeData.advEndV[6] = 2400;

		   ChargeData.advCutV[0] = 3200;
		   ChargeData.advCutV[1] = 2600;
		   ChargeData.advCutV[2] = 3100;
		   ChargeData.advCutV[3] = 3200;
		   ChargeData.advCutV[4] = 1000;
		   ChargeData.advCutV[5] = 1000;
		   ChargeData.advCutV[6] = 1800;
		   ChargeData.advTrick = 0;
		   ChargeData.advCycway = 0;

		     timer1.Interval = 500;
			 timer2.Interval = 200;
			 timer3.Interval = 80;

			 // Initial slider limits. Get_Charge_Data and the machine-ID parsers later overwrite
			 // several of these maxima according to the core type reported.
			 chgForm.colorSlider_1SetCycCount.Maximum = 3;
			 chgForm.colorSlider_2SetCycCount.Maximum = 3;
			 chgForm.colorSlider_1SetDisCurrent.Minimum = 1;
			 chgForm.colorSlider_1SetDisCurrent.Maximum = 50;
			 chgForm.colorSlider_2SetDisCurrent.Minimum = 1;
			 chgForm.colorSlider_2SetDisCurrent.Maximum = 50;
			 
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-style layout. The left has a 190-pixel column of tab labels, the top has the
		/// title and the window buttons, and panel_Main sits at (196, 80) at 1080 × 650 to hold the
		/// pages. The form has no border, so MainWindow_MouseDown and MouseMove move it, and two
		/// labels minimise and close it.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
			this.label_FormMini = new System.Windows.Forms.Label();
			this.label_FormClose = new System.Windows.Forms.Label();
			this.label_Title = new System.Windows.Forms.Label();
			this.label_MachineType = new System.Windows.Forms.Label();
			this.label_HelpMain = new System.Windows.Forms.Label();
			this.label_ProgramMain = new System.Windows.Forms.Label();
			this.label_SystemMain = new System.Windows.Forms.Label();
			this.label_ChargeMain = new System.Windows.Forms.Label();
			this.label_usbstate = new System.Windows.Forms.Label();
			this.label_Logo = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.timer2 = new System.Windows.Forms.Timer(this.components);
			this.timer3 = new System.Windows.Forms.Timer(this.components);
			this.panel_Main = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// label_FormMini
			// 
			this.label_FormMini.BackColor = System.Drawing.Color.Transparent;
			this.label_FormMini.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.label_FormMini.Font = new System.Drawing.Font("SimHei", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.label_FormMini.ForeColor = System.Drawing.Color.White;
			this.label_FormMini.Location = new System.Drawing.Point(1200, 9);
			this.label_FormMini.Name = "label_FormMini";
			this.label_FormMini.Size = new System.Drawing.Size(32, 22);
			this.label_FormMini.TabIndex = 16;
			this.label_FormMini.Text = "－";
			this.label_FormMini.Click += new System.EventHandler(this.label_FormMini_Click);
			this.label_FormMini.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label_FormMini_MouseDown);
			this.label_FormMini.MouseEnter += new System.EventHandler(this.label_FormMini_MouseEnter);
			this.label_FormMini.MouseLeave += new System.EventHandler(this.label_FormMini_MouseLeave);
			this.label_FormMini.MouseUp += new System.Windows.Forms.MouseEventHandler(this.label_FormMini_MouseUp);
			// 
			// label_FormClose
			// 
			this.label_FormClose.BackColor = System.Drawing.Color.Transparent;
			this.label_FormClose.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.label_FormClose.Font = new System.Drawing.Font("NSimSun", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.label_FormClose.ForeColor = System.Drawing.Color.White;
			this.label_FormClose.Location = new System.Drawing.Point(1240, 9);
			this.label_FormClose.Name = "label_FormClose";
			this.label_FormClose.Size = new System.Drawing.Size(32, 22);
			this.label_FormClose.TabIndex = 17;
			this.label_FormClose.Text = "×";
			this.label_FormClose.Click += new System.EventHandler(this.label_FormClose_Click);
			this.label_FormClose.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label_FormClose_MouseDown);
			this.label_FormClose.MouseEnter += new System.EventHandler(this.label_FormClose_MouseEnter);
			this.label_FormClose.MouseLeave += new System.EventHandler(this.label_FormClose_MouseLeave);
			// 
			// label_Title
			// 
			this.label_Title.AutoSize = true;
			this.label_Title.BackColor = System.Drawing.Color.Transparent;
			this.label_Title.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label_Title.ForeColor = System.Drawing.Color.White;
			this.label_Title.Location = new System.Drawing.Point(220, 25);
			this.label_Title.Name = "label_Title";
			this.label_Title.Size = new System.Drawing.Size(252, 27);
			this.label_Title.TabIndex = 18;
			this.label_Title.Text = "Charge Tracker  V3.04";
			// 
			// label_MachineType
			// 
			this.label_MachineType.AutoSize = true;
			this.label_MachineType.BackColor = System.Drawing.Color.Transparent;
			this.label_MachineType.Font = new System.Drawing.Font("SimHei", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.label_MachineType.ForeColor = System.Drawing.Color.White;
			this.label_MachineType.Location = new System.Drawing.Point(989, 20);
			this.label_MachineType.Name = "label_MachineType";
			this.label_MachineType.Size = new System.Drawing.Size(0, 35);
			this.label_MachineType.TabIndex = 19;
			// 
			// label_HelpMain
			// 
			this.label_HelpMain.BackColor = System.Drawing.Color.Transparent;
			this.label_HelpMain.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.label_HelpMain.Image = global::ChargeMaster3.ResourceImage.HelpMain_01;
			this.label_HelpMain.Location = new System.Drawing.Point(0, 320);
			this.label_HelpMain.Name = "label_HelpMain";
			this.label_HelpMain.Size = new System.Drawing.Size(190, 80);
			this.label_HelpMain.TabIndex = 15;
			this.label_HelpMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label_HelpMain_MouseDown);
			this.label_HelpMain.MouseEnter += new System.EventHandler(this.label_HelpMain_MouseEnter);
			this.label_HelpMain.MouseLeave += new System.EventHandler(this.label_HelpMain_MouseLeave);
			this.label_HelpMain.MouseUp += new System.Windows.Forms.MouseEventHandler(this.label_HelpMain_MouseUp);
			// 
			// label_ProgramMain
			// 
			this.label_ProgramMain.BackColor = System.Drawing.Color.Transparent;
			this.label_ProgramMain.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.label_ProgramMain.Image = global::ChargeMaster3.ResourceImage.ProgramMain_01;
			this.label_ProgramMain.Location = new System.Drawing.Point(0, 240);
			this.label_ProgramMain.Name = "label_ProgramMain";
			this.label_ProgramMain.Size = new System.Drawing.Size(190, 80);
			this.label_ProgramMain.TabIndex = 14;
			this.label_ProgramMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label_ProgramMain_MouseDown);
			this.label_ProgramMain.MouseEnter += new System.EventHandler(this.label_ProgramMain_MouseEnter);
			this.label_ProgramMain.MouseLeave += new System.EventHandler(this.label_ProgramMain_MouseLeave);
			this.label_ProgramMain.MouseUp += new System.Windows.Forms.MouseEventHandler(this.label_ProgramMain_MouseUp);
			// 
			// label_SystemMain
			// 
			this.label_SystemMain.BackColor = System.Drawing.Color.Transparent;
			this.label_SystemMain.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.label_SystemMain.Image = global::ChargeMaster3.ResourceImage.SystemMain_01;
			this.label_SystemMain.Location = new System.Drawing.Point(0, 160);
			this.label_SystemMain.Name = "label_SystemMain";
			this.label_SystemMain.Size = new System.Drawing.Size(190, 80);
			this.label_SystemMain.TabIndex = 13;
			this.label_SystemMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label_SystemMain_MouseDown);
			this.label_SystemMain.MouseEnter += new System.EventHandler(this.label_SystemMain_MouseEnter);
			this.label_SystemMain.MouseLeave += new System.EventHandler(this.label_SystemMain_MouseLeave);
			this.label_SystemMain.MouseUp += new System.Windows.Forms.MouseEventHandler(this.label_SystemMain_MouseUp);
			// 
			// label_ChargeMain
			// 
			this.label_ChargeMain.BackColor = System.Drawing.Color.Transparent;
			this.label_ChargeMain.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.label_ChargeMain.Image = global::ChargeMaster3.ResourceImage.ChargeMain_02;
			this.label_ChargeMain.Location = new System.Drawing.Point(0, 80);
			this.label_ChargeMain.Name = "label_ChargeMain";
			this.label_ChargeMain.Size = new System.Drawing.Size(190, 80);
			this.label_ChargeMain.TabIndex = 12;
			this.label_ChargeMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label_ChargeMain_MouseDown);
			this.label_ChargeMain.MouseEnter += new System.EventHandler(this.label_ChargeMain_MouseEnter);
			this.label_ChargeMain.MouseLeave += new System.EventHandler(this.label_ChargeMain_MouseLeave);
			this.label_ChargeMain.MouseUp += new System.Windows.Forms.MouseEventHandler(this.label_ChargeMain_MouseUp);
			// 
			// label_usbstate
			// 
			this.label_usbstate.BackColor = System.Drawing.Color.Transparent;
			this.label_usbstate.Image = global::ChargeMaster3.ResourceImage.Usb_NotConnect;
			this.label_usbstate.Location = new System.Drawing.Point(0, 706);
			this.label_usbstate.Name = "label_usbstate";
			this.label_usbstate.Size = new System.Drawing.Size(190, 25);
			this.label_usbstate.TabIndex = 7;
			// 
			// label_Logo
			// 
			this.label_Logo.BackColor = System.Drawing.Color.Transparent;
			this.label_Logo.Image = global::ChargeMaster3.Properties.Resources.OL;
			this.label_Logo.Location = new System.Drawing.Point(0, 0);
			this.label_Logo.Name = "label_Logo";
			this.label_Logo.Size = new System.Drawing.Size(190, 80);
			this.label_Logo.TabIndex = 2;
			this.label_Logo.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label_Logo_MouseDown);
			this.label_Logo.MouseEnter += new System.EventHandler(this.label_Logo_MouseEnter);
			this.label_Logo.MouseLeave += new System.EventHandler(this.label_Logo_MouseLeave);
			this.label_Logo.MouseUp += new System.Windows.Forms.MouseEventHandler(this.label_Logo_MouseUp);
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// timer2
			// 
			this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
			// 
			// timer3
			// 
			this.timer3.Tick += new System.EventHandler(this.timer3_Tick);
			// 
			// panel_Main
			// 
			this.panel_Main.BackColor = System.Drawing.Color.Transparent;
			this.panel_Main.Location = new System.Drawing.Point(196, 80);
			this.panel_Main.Name = "panel_Main";
			this.panel_Main.Size = new System.Drawing.Size(1080, 650);
			this.panel_Main.TabIndex = 20;
			// 
			// MainWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(45)))), ((int)(((byte)(85)))));
			this.BackgroundImage = global::ChargeMaster3.ResourceImage.MainBackImage;
			this.ClientSize = new System.Drawing.Size(1280, 730);
			this.Controls.Add(this.panel_Main);
			this.Controls.Add(this.label_MachineType);
			this.Controls.Add(this.label_Title);
			this.Controls.Add(this.label_FormClose);
			this.Controls.Add(this.label_FormMini);
			this.Controls.Add(this.label_HelpMain);
			this.Controls.Add(this.label_ProgramMain);
			this.Controls.Add(this.label_SystemMain);
			this.Controls.Add(this.label_ChargeMain);
			this.Controls.Add(this.label_usbstate);
			this.Controls.Add(this.label_Logo);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MainWindow";
			this.Opacity = 0.99D;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Charge Tracker ";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainWindow_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainWindow_MouseMove);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		/// <summary>
		/// Loads the settings ChargeData holds for both slots into the charge page's controls, then
		/// switches to that page. chgForm.programon is true only while those controls are being
		/// set.
		/// </summary>
		private void proForm_programslect(bool start)
		{
			chgForm.programon = true;
			
	            this.chgForm.comboBox_1Battype.SelectedIndex=ChargeData.Type[0];             			        //电池类型
				this.chgForm.comboBox_1Chargemode.SelectedIndex=ChargeData.Mode[0];              				//充电模式
				this.chgForm.colorSlider_1SetCell.Value = ChargeData.Cells[0];                   				//单元数	
				// The slider shows Cur / 100 only while that is below the slider's Maximum;
				// otherwise it takes Maximum. With Cur 5000 and Maximum 200 it shows 50, and with
				// Maximum 40 it shows 40.
				if(chgForm.colorSlider_1SetCurrent.Maximum>ChargeData.Cur[0]/100)
				   this.chgForm.colorSlider_1SetCurrent.Value = ChargeData.Cur[0]/100;            				//充电电流
				else
			        this.chgForm.colorSlider_1SetCurrent.Value = chgForm.colorSlider_1SetCurrent.Maximum; 
				
				// dCur is divided by 100 the same way as Cur, so the default 100 shows as 1, the
				// discharge slider's Minimum.
				this.chgForm.colorSlider_1SetDisCurrent.Value= ChargeData.dCur[0]/100;           				//放电电流
				this.chgForm.colorSlider_1SetCycCount.Value = ChargeData.Cycle_Count[0];         				//循环次数
				this.chgForm.colorSlider_1SerRepeakCount.Value = ChargeData.RPeak_Count[0];         			//重复峰值  
				
				this.chgForm.comboBox_2Battype.SelectedIndex = ChargeData.Type[1];             			        //电池类型
				this.chgForm.comboBox_2Chargemode.SelectedIndex = ChargeData.Mode[1];              				//充电模式
				this.chgForm.colorSlider_2SetCell.Value = ChargeData.Cells[1];                   				//单元数	
				if(chgForm.colorSlider_2SetCurrent.Maximum>ChargeData.Cur[1]/100)
				   this.chgForm.colorSlider_2SetCurrent.Value = ChargeData.Cur[1]/100;            				//充电电流
				else
			        this.chgForm.colorSlider_2SetCurrent.Value = chgForm.colorSlider_2SetCurrent.Maximum; 
				
				this.chgForm.colorSlider_2SetDisCurrent.Value = ChargeData.dCur[1]/100;           				//放电电流
				this.chgForm.colorSlider_2SetCycCount.Value = ChargeData.Cycle_Count[1];          				//循环次数	
				this.chgForm.colorSlider_2SetRepeakCount.Value = ChargeData.RPeak_Count[1] ;
				chgForm.programon = false;
				
				// Same page switch that label_ChargeMain_MouseDown performs, but done here
				// whatever the charging or update state.
				this.ChargeMainChecked = true;                                  //显示充电数据
				this.SystemMainChecked = false;
				this.ProgramMainChecked = false;
				this.HelpMainChecked = false;
				this.label_ChargeMain.Image = global::ChargeMaster3.ResourceImage.ChargeMain_02;
				this.label_SystemMain.Image = global::ChargeMaster3.ResourceImage.SystemMain_01;
				this.label_ProgramMain.Image =global::ChargeMaster3.ResourceImage.ProgramMain_01;
				this.label_HelpMain.Image =global::ChargeMaster3.ResourceImage.HelpMain_01;
				label_ChargeMain.BorderStyle=BorderStyle.Fixed3D;
				label_SystemMain.BorderStyle=BorderStyle.None;
				label_ProgramMain.BorderStyle=BorderStyle.None;
				label_HelpMain.BorderStyle=BorderStyle.None;	
				
				panel_Main.Controls.Clear();
				chgForm.TopLevel = false;
				this.panel_Main.Controls.Add(chgForm);
				chgForm.Show();
				
		}
		
		/// <summary>
		/// Takes the hex text from the system page, converts it, and starts the update. timer2 is
		/// stopped first because it would otherwise clear the ChargeData.dataReceived flag that
		/// timer3 waits for. UFirmware goes on only if ConvertToBin accepted the image and set
		/// FileLoaded.
		/// </summary>
		private void sysForm_myupdatafirme(string HexFile)
		{
			timer2.Stop();

			BinBuffer = ConvertToBin(HexFile);
			UFirmware();
			
		}
		/// <summary>
		/// Handles start and stop for slot id (0 or 1), with method 0 starting and 1 stopping;
		/// other pairs do nothing. Each branch starts timer2 so replies get read, sends the
		/// command, and warns if Send_USB_CMD returns false, which it does only when no device has
		/// been found.
		/// </summary>
		private void chgForm_StartStopCharge(uint id ,uint method)             //启动 暂停充电
		{
			bool flag;
			
			if((id==0)&&(method==0))                       //启动  暂停充电
			{
			  timer2.Start();
			 flag=	Send_USB_CMD(0,CMD_PHONE_TO_MCU_START_CHARGER);
			 if (!flag)
                  MessageBox.Show("error,check USB connector!");
			 
			 // Zeroing the three time values makes the new run's curve start at x = 0, not after
			 // the last run's samples.
			 disTime[0] = 0;
			 advTime[0] = 0;
			 lastTime[0] = 0;
			 
			 
			 this.chgForm.ClearList(0);
			  // A start on slot 0 also zeroes all 65 bytes of inPacket; a start on slot 1 does
			  // not.
			  for(int i = 0; i < 65; i++)
				inPacket[i] = 0;
			}
			else if((id==0)&&(method==1))                   //停止关闭充电
			{
				 timer2.Start();
				 flag=Send_USB_CMD(0,CMD_PHONE_TO_MCU_STOP_CHARGER);
				 if (!flag)
		              MessageBox.Show("error,check USB connector!");
				   
			  // Stopping clears the slot's curve, redraws the empty graph, and sets the readouts
			  // back to zero.
			  this.chgForm.ClearList(0);
		      chgForm.zedGraphControl1.AxisChange();
	  	      chgForm.zedGraphControl1.Refresh();
				//显示初值
		      chgForm.label_1DispalyTime.Text="Time:00:00:00";
			  chgForm.label_1DisplayCurrent.Text="Current:0.0 A";
			  chgForm.label_1DisplayCapacity.Text="Capacity:0mAh";
			  chgForm.label_1DispalyVoltage.Text="Voltage:0.0V";
              chgForm.label_1DisplayTemperature.Text="Temperature:0℃";  
		
			 
			 // With Startdispaly off, later TAKE_DATA replies for this slot still update cells and
			 // errors but draw nothing until the time reads 1 again.
			 Startdispaly[0]=false;
			}
			else if((id==1)&&(method==0))
			{
				 timer2.Start();
				 flag=Send_USB_CMD(1,CMD_PHONE_TO_MCU_START_CHARGER);
				 if (!flag)
		              MessageBox.Show("error,check USB connector!");
				 
				   	 disTime[1] = 0;
				     lastTime[1] = 0;
				     advTime[1] = 0;
				  
			     chgForm.ClearList(1);	
			}
			else if((id==1)&&(method==1))
			{ 	timer2.Start();
				flag=Send_USB_CMD(1,CMD_PHONE_TO_MCU_STOP_CHARGER);
				 if (!flag)
		              MessageBox.Show("error,check USB connector!");
			   this.chgForm.ClearList(1);
		       chgForm.zedGraphControl2.AxisChange();
	  	       chgForm.zedGraphControl2.Refresh();
				//显示初值
		       chgForm.label_2DispalyTime.Text="Time:00:00:00";
			  chgForm.label_2DisplayCurrent.Text="Current:0.0 A";
			  chgForm.label_2DisplayCapacity.Text="Capacity:0mAh";
			  chgForm.label_2DispalyVoltage.Text="Voltage:0.0V";
              chgForm.label_2DisplayTemperature.Text="Temperature:0℃"; 
		
				
			  Startdispaly[1]=false;
			}
		}
		
		/// <summary>
		/// Starts timer1 when the system page asks; if timer1 is already running it simply stays
		/// on.
		/// </summary>
		private void sysForm_StartTimer1(bool start)       //系统设置后，主窗口发送时间同步命令
		{
		  timer1.Start();
		}
		
		/// <summary>
		/// Runs one step of the firmware update per tick. After a warm-up, a tick either waits for
		/// the awaited reply, stops the update on a timeout or a rejected reply, or sends the
		/// request for the current step. When a reply is accepted, that same tick goes on to send
		/// the next request.
		/// </summary>
		private void timer3_Tick(object sender, EventArgs e)
		{
			
		
	  	    // Until the HID output report length reads 65, the update does nothing and drops any
	  	    // reply flag.
	  	    if(UsbLibrary.HIDDevice.OutputLength != 65)
				{
					ChargeData.dataReceived=false;
					return;
				}
				
			// Warm-up: counted ticks 1 to 299 only wait, about 24 s at 80 ms. At tick 150, about
			// 12 s in, a get-information request goes out unless exactly 5 replies have been
			// counted, and the count restarts.
			if ((start_update = start_update + 1) < 300)
			{
				if(start_update == 150)
				{
					if(packet_counter != 5)	//if no ack or device no response
					{
						outGetDviceInfomation();
						packet_counter = 0;
					}
				}
				return;
			}
			// Pinned at 300 so later ticks skip the warm-up without the counter growing.
			start_update = 300;

			bool send_err = false;
			
			// The update waits for its own replies on ChargeData.waitAck2; waitAck belongs to the
			// timer1 status polling.
			if(ChargeData.waitAck2)
		    {
				if(ChargeData.dataReceived)
				{
					ChargeData.dataReceived = false;
					timerCounter = 0;
					// checkAck judges the reply against request and, on success, also moves
					// updataStep or the block state forward.
					send_err	= this.checkAck()?false:true;
					ChargeData.waitAck2 = false;
				}
				else
				{
					// About 20 × 80 ms = 1.6 s without a reply stops the update below. Until then the
					// tick only waits.
					if(++timerCounter < 20)
						return;
					send_err = true;
				}

				// No reply, or a rejected one, stops the update and names the request. waitAck2 is
				// still set only when no reply came.
				if(send_err)
				{
					timer3.Enabled = false;
					sysForm.timer3enable = false;
					if(ChargeData.waitAck2)
					{
						ChargeData.waitAck2 = false;
						if(request == REQENUM.start_updata)
							MessageBox.Show("start updata err1");
						else if(request == REQENUM.start_vector)
							MessageBox.Show("start vector err1");
						else if(request == REQENUM.get_result)
							MessageBox.Show("get result err1");
					}
					else if(request == REQENUM.start_updata)
						MessageBox.Show("start updata err2");
					else if(request == REQENUM.start_vector)
						MessageBox.Show("start vector err2");
					else if(request == REQENUM.get_result)
						MessageBox.Show("get result err2");
					
					// On failure, the system page's buttons return to their idle state and the
					// lock and updating flags are cleared. This lets page switching and the status
					// polling in timer1 run again.
					timerCounter = 0;
					sysForm.button_CheckVersion.Enabled = true;
					sysForm.button_Updata.Enabled = false;
					sysForm.button_1SendTodevice.Enabled=true;
					sysForm.button_1LoadFromDevice.Enabled=true;
					sysForm.button_2SendTodevice.Enabled=true;	
					sysForm.button_2LoadFromDevice.Enabled=true;			
				   ChargeData.onChargeLock = false;
				  ChargeData.updating = false;
					return;
				
				}

					
				}

			
			// Each request step sets waitAck2 and request together and zeroes timerCounter. The
			// next ticks then wait for its reply, and a failure message can name the request.
			if(updataStep == UPDATAENUM.get_device_infomation)
			{
				outGetDviceInfomation();
				ChargeData.waitAck2 = true;
				timerCounter = 0;
				request = REQENUM.get_information;
			}
			else if(updataStep == UPDATAENUM.start_updata)
			{
				outStartSignal();
				ChargeData.waitAck2 = true;
				timerCounter = 0;
				request = REQENUM.start_updata;
			}
			else if(updataStep == UPDATAENUM.send_code)
			{
				// outCodeDate sends one packet per tick and returns true only once addSend reaches
				// max_add. At that point the result request goes out on the same tick.
				if(outCodeDate())
				{
					outCheckResult();
					ChargeData.waitAck2 = true;
					timerCounter = 0;
					request = REQENUM.get_result;
					updataStep = UPDATAENUM.check_result;
				}
			}
			else if(updataStep == UPDATAENUM.check_result)
			{
				// The get_result reply has been checked above: a failed sum stops the update
				// before this step.
				outExecutApp();
				// Completion: the execute request is sent without waiting for a reply and timer3
				// stops. The page then shows ChargeData.update_ok_version, and its buttons and
				// progress bar are reset.
				vectorStart = false;
					
					timer3.Enabled = false;
					sysForm.timer3enable = false;
				FileLoaded = true;
				MessageBox.Show("Upgrade Complete");
				sysForm.label_Version.Text = "Version:"+ ChargeData.update_ok_version;
					updataStep = UPDATAENUM.finsh;
				sysForm.button_CheckVersion.Enabled = true;
						sysForm.button_Updata.Enabled = false;
						sysForm.button_1SendTodevice.Enabled=true;
						sysForm.button_1LoadFromDevice.Enabled=true;
						sysForm.button_2SendTodevice.Enabled=true;	
						sysForm.button_2LoadFromDevice.Enabled=true;			
				ChargeData.onChargeLock = false;
			sysForm.progressBarX_Updata.Value=0;
			waitAck = false;
					ChargeData.updating = false;

			}
	}
		
		/// <summary>
		/// Sends execute_application with bytes 2 to 32 zeroed. With no device present, it stops
		/// timer1 and warns instead.
		/// </summary>
		private void outExecutApp()
		{
		
		outPacket[0] = 0;
		outPacket[1] = (byte)REQENUM.execute_application;
		for(int i  =2; i < 33; i++)
		{
			outPacket[i] = 0;
		}
		if (usb.SpecifiedDevice != null)
		{
		  usb.SpecifiedDevice.SendData(outPacket);
		}
		else
		{
		     timer1.Enabled = false;
			 MessageBox.Show("Sorry but your device is not present. Plug it in!! "); 
		}
		}
		
		/// <summary>
		/// Asks for the result of the written image. checkResultACK accepts only a reply with
		/// get_result in byte 1 and 1 in byte 2.
		/// </summary>
		private void outCheckResult()
		{
		   
		outPacket[0] = 0;
		outPacket[1] = (byte)REQENUM.get_result;
		for(int i  =2; i < 33; i++)
		{
			outPacket[i] = 0;
		}
		
		
		if (usb.SpecifiedDevice != null)
		{
		  usb.SpecifiedDevice.SendData(outPacket);
		}
		else
		{
		     timer1.Enabled = false;
			 MessageBox.Show("Sorry but your device is not present. Plug it in!! "); 
		}
		  
		  
		}
		
		/// <summary>
		/// Drives one tick of the send_code step. With no block open, it sends the next block's
		/// start request and waits for the ack. With a block open, it sends one 31-byte packet per
		/// tick, and after the last packet it pauses vectorDelay ticks before the next block. It
		/// then updates the progress bar and reports whether all max_add bytes are out.
		/// </summary>
		private bool outCodeDate()
		{
			if(!vectorStart)
			{
			  outVectorStart();
			  ChargeData.waitAck2 = true;
			timerCounter = 0;
			request = REQENUM.start_vector;
			}
			else
			{
				if(vectorDelay == 0)
				{
					// When a block is complete, vector moves to addSend, the next block's start
					// offset. After the first block, both are 1024.
					if(outVectorCode())
					{
						vector = addSend;
						vectorBytesSended = 0;
						vectorDelay = 5;		//delay 5 * 160 ms
					}
				}
				else
				{
				// Counting 5 down to 0 takes five ticks. The tick that reaches 0 clears
				// vectorStart, so the tick after sends the next start_vector.
				if(vectorDelay > 0)
					vectorDelay--;
					if(vectorDelay == 0)
						vectorStart = false;
						
				}
			}

			int percent;
			// max_add is zero if no data record was parsed. This line would then divide by zero,
			// but UFirmware runs only with FileLoaded set, and a file without data never sets it.
			percent = (addSend) * 100 / max_add; 

			// Percentage sent: 2048 of 5120 bytes gives 40. It is capped at 100 for the progress
			// bar.
			if(percent > 100)
				percent = 100;
			sysForm.progressBarX_Updata.Value=percent;
			
			// Blocks are 1024 bytes and max_add is a multiple of 1024, so addSend lands exactly on
			// max_add after the last block, and vector is zeroed.
			if(addSend >= max_add)
			{
				vector = 0;
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Fills bytes 2 to 32 of a send_code packet with the current block's next image bytes,
		/// padding with 0 once the block is used up. A 1024-byte block takes 34 packets: 33 full
		/// ones carry 1023 bytes, and the last carries 1 byte and 30 zeros. Returns true once the
		/// block's last byte has gone.
		/// </summary>
		private bool outVectorCode()
		{
			 outPacket[0] = 0;
		outPacket[1] = (byte)REQENUM.send_code;

		for(int i=0;i<31;i++)
		{
			if(vectorBytesSended < vectorBytes)
			{
				outPacket[2 + i] = BinBuffer[addSend];
				vectorBytesSended++;
				addSend++;
			}
			else
				outPacket[2 + i] = 0;
		}
		
        if (usb.SpecifiedDevice != null)
		{
		  usb.SpecifiedDevice.SendData(outPacket);
		}
		else
		{   
		    MessageBox.Show("Sorry but your device is not present. Plug it in!! "); 
		} 
		
	  return (vectorBytesSended == vectorBytes);
		

		}
		
		/// <summary>
		/// Opens a block of 1024 bytes, or of what is left of the image if less. The request
		/// carries the block's image offset big-endian in bytes 2 to 5 and its size in bytes 6 and
		/// 7: offset 2048 goes as 00 00 08 00 and size 1024 as 04 00. checkVectorACK expects bytes
		/// 0 to 7 echoed back.
		/// </summary>
		private void outVectorStart()
		{
			
		if((max_add - vector) >= (32 * 32))
		{
			vectorBytes = 1024; //1024
		}
		else
		{
			vectorBytes = max_add - vector;
		}


			outPacket[0] = 0;
		outPacket[1] = (byte)REQENUM.start_vector;
		outPacket[2] = (byte)((vector >> 24) & 0xff);
		outPacket[3] = (byte)((vector >> 16) & 0xff);
		outPacket[4] = (byte)((vector >> 8) & 0xff);
		outPacket[5] = (byte)((vector >> 0) & 0xff);
		outPacket[6] = (byte)(vectorBytes >> 8);
		outPacket[7] = (byte)(vectorBytes & 0xff);
		for(int i  =8; i < 33; i++)
		{
			outPacket[i] = 0;
		}
		
		if (usb.SpecifiedDevice != null)
		{
		  usb.SpecifiedDevice.SendData(outPacket);
		}
		else
		  MessageBox.Show("Sorry but your device is not present. Plug it in!! ");
		}
		
		
		/// <summary>
		/// Announces the update. It sums every image byte into checkSum, then sends max_add and the
		/// sum big-endian in bytes 2 to 5 and 6 to 9; max_add 5120 goes as 00 00 14 00.
		/// checkStartAck accepts only a reply that repeats bytes 0 to 32 exactly.
		/// </summary>
		private void outStartSignal()
		{
			
			checkSum = 0;
		for(int i = 0; i < max_add; i++)
		{
			checkSum += BinBuffer[i];
		}

		
		outPacket[0] = 0;
		outPacket[1] = (byte)REQENUM.start_updata;
		outPacket[2] = (byte)((max_add >> 24) & 0xff);
		outPacket[3] = (byte)((max_add >> 16) & 0xff);
		outPacket[4] = (byte)((max_add >> 8) & 0xff);
		outPacket[5] = (byte)((max_add >> 0) & 0xff);
		outPacket[6] = (byte)((checkSum >> 24) & 0xff);
		outPacket[7] = (byte)((checkSum >> 16) & 0xff);
		outPacket[8] = (byte)((checkSum >> 8) & 0xff);
		outPacket[9] = (byte)((checkSum >> 0) & 0xff);
		
		for(int i  =10; i < 33; i++)
		{
			outPacket[i] = 0;
		}
		
		if (usb.SpecifiedDevice != null)
		{
		  usb.SpecifiedDevice.SendData(outPacket);
		}
		else
		{
		    timer1.Enabled = false;
			MessageBox.Show("Sorry but your device is not present. Plug it in!! "); 
		}
		   
		  
		}
		
		/// <summary>
		/// Judges the reply in inPacket against the awaited request and applies its effect. An
		/// accepted information reply moves on to start_updata, and an accepted start reply moves
		/// on to send_code. An accepted vector reply opens the block and zeroes its byte count. A
		/// result reply only returns the verdict, and timer3 acts on it.
		/// </summary>
		private bool checkAck()
		{
			bool retValue = false;

			if(request == REQENUM.get_information)
			{
				if(checkDeviceInformationACK())
				{
					updataStep = UPDATAENUM.start_updata;
					retValue = true;
				}
				else
				{
					retValue = false;
				}

			}
			else if(request == REQENUM.start_updata)
			{
				if(checkStartAck())
				{
					updataStep = UPDATAENUM.send_code;
					retValue = true;
				}
				else
				{
					retValue = false;
				}
			}
			else if(request == REQENUM.start_vector)
			{
				if(checkVectorACK())
				{
					retValue = true;
					vectorStart = true;
					vectorBytesSended = 0;
				}
			}
			else if(request == REQENUM.get_result)
			{
				if(checkResultACK())
				{
					retValue = true;
				}
			}

			return retValue;
		}

		/// <summary>
		/// Counts mismatches and accepts only zero. The echoed request code must be in byte 1 and
		/// the status value 1 in byte 2.
		/// </summary>
		private  bool checkResultACK()
		{
			int check_sum = 0;
			
			if(inPacket[1] != (byte)(REQENUM.get_result))
				check_sum++;
			if(inPacket[2] != 1)
				check_sum++;


			if(check_sum == 0x00)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Accepts the vector reply when its first 8 bytes equal the start_vector request still
		/// held in outPacket and byte 8 is 1. outPacket must therefore still hold that request when
		/// the reply is checked.
		/// </summary>
		private bool checkVectorACK()
		{
		    int check_sum = 0;
			for(int i = 0; i < (0+8); i ++)
			{
				if(inPacket[i] != outPacket[i])
					check_sum++;
			}
			if(inPacket[8] != 1)
				check_sum++;


			if(check_sum == 0x00)
				return true;
			else
				return false;
		}
		
		/// <summary>
		/// Byte-for-byte echo of the 33-byte start request, including max_add and the checksum.
		/// </summary>
		private bool checkStartAck()
		{
			int check_sum = 0;
			for(int i = 0; i < (0+33); i ++)
			{
				if(inPacket[i] != outPacket[i])
					check_sum++;
			}


			if(check_sum == 0x00)
				return true;
			else
				return false;
		}
		
		/// <summary>
		/// The return value depends only on bytes 3, 4 and 5 all being 0x55.
		/// </summary>
		private bool checkDeviceInformationACK()
		{
			int check_sum = 0;
			
			if(inPacket[1] != 0)
					check_sum++;
			if(inPacket[2] == 0x00 || inPacket[2] == 0xff)
					check_sum++;
			if(inPacket[3] == 0x55 && inPacket[4] == 0x55 && inPacket[5] == 0x55)
			{
				
				return true;
			}

			
				return false;
		}

		/// <summary>
		/// Sends the get_information request with bytes 2 to 32 zeroed. Without a device, it stops
		/// timer3 and timer2, clears updating and warns, which ends the update and halts reply
		/// handling.
		/// </summary>
		private void outGetDviceInfomation()
		{
			outPacket[0] = 0;
			outPacket[1] = (byte)REQENUM.get_information;
			for(int i  =2; i < 33; i++)
			{
				outPacket[i] = 0;
			}

			if (usb.SpecifiedDevice != null)
		{
			usb.SpecifiedDevice.SendData(outPacket);
		}
		else
		{
		  timer3.Enabled = false;
		  sysForm.timer3enable = false;
		  timer2.Enabled = false;
		  ChargeData.updating = false;
		  MessageBox.Show("Sorry but your device is not present. Plug it in!! "); 
		} 
		
		}
		

		
		
		/// <summary>
		/// Starts an update when a device is known and an image is loaded. It sends the framed
		/// CMD_USB_UPDATE command, resets every counter and block field, sets the first step and
		/// enables timer3. With no device it warns and searches for one; with no image it only
		/// warns.
		/// </summary>
		private void UFirmware()
		{  
			if(!ChargeData.DeviceFounded)
					{
						MessageBox.Show("Not Found a Device！");
						usbSendConnectData();
						return ;
					}
			
				if(FileLoaded)
				{
					
					// Framed like Send_USB_CMD's output: length 3 in byte 2, the command in byte
					// 3, 0 in byte 4, then the checksum and the two end bytes. 136 is the sum of
					// bytes 3 and 4, 0x88 + 0, as the checksum rule gives.
					outPacket[0] = 0;
					outPacket[1] = UART_DATA_START;
					outPacket[2] = 3;
					outPacket[3] = CMD_USB_UPDATE;
					outPacket[4] = 0;
					outPacket[5] = 136;
					outPacket[6] = DATA_END1;
					outPacket[7] = DATA_END2;
					usb.SpecifiedDevice.SendData(outPacket);

					start_update = 0;
					packet_counter = 0;
					addSend = 0;
					sysForm.progressBarX_Updata.Value=0;

					updataStep = UPDATAENUM.get_device_infomation;
					
					request = REQENUM.get_information;

					ChargeData.waitAck2 = false;
					timerCounter = 0;
					vectorStart = false;
					vectorBytesSended = 0;
					vector = 0;
					// From here timer3 takes over; its first 299 counted ticks only wait.
					timer3.Enabled = true;
					sysForm.timer3enable = true;
					ChargeData.dataReceived = false;
					
				}
				else
				{	
					MessageBox.Show("File not Load");
				}


		}
		
		
		/// <summary>
		/// Parses Intel HEX text into a 131072-byte image prefilled with 0xFF. Each data byte goes
		/// at its absolute address minus 0x08004000, and max_add and FileLoaded are set. Only type
		/// 04 records (upper 16 address bits) and type 00 records (data) are read; the scan for the
		/// next ':' passes over the others. Any failure shows a message, clears FileLoaded and
		/// returns the buffer as it stands.
		/// </summary>
		private byte[] ConvertToBin(string HexFile)
		{
		
		int i = 0;
		int len = 0;
		int bin_add = 0;
		int tmp_add = 0;
		int record_type = 0;
		int address = 0;
		int make_up = 0;
		
		// 131072 bytes are allocated, yet the length check below accepts no more than 114688 (112
		// KiB). Data addresses past the 128 KiB buffer are refused as too long at once.
		byte[] retBuffer = new byte[131072];
		string bStr = null;

	    max_add=0;
		for(int j=0;j<131072;j++)
		{
			retBuffer[j]=0xff;
		}	
        // Only the first character is checked here; digits that are not hex, or a record cut short,
        // say the same below.
        if(HexFile.Length == 0 || HexFile[i] != ':')
		{
			MessageBox.Show("Err hex");
			FileLoaded=false;
			return retBuffer;
		}
			
        try
        {
        while(i < HexFile.Length)
		{
		  // Characters between records, such as line breaks, are skipped one at a time by the i++
		  // at the bottom of the loop.
		  if(HexFile[i] == ':')
		  {
			  //1、判断冒号
			 i++;
	         //2、判断数据个数
			 bStr = HexFile.Substring(i, 2);
			 len = int.Parse(bStr, System.Globalization.NumberStyles.HexNumber);
			 i = i + 2;
			 //3、地址
			 bStr = HexFile.Substring(i, 4);
			 bin_add = int.Parse(bStr, System.Globalization.NumberStyles.HexNumber);
			 i = i + 4; 
			 //4、判断数据类型
			 bStr = HexFile.Substring(i, 2);
			 record_type = int.Parse(bStr, System.Globalization.NumberStyles.HexNumber);
			 i = i + 2;
			
			 // A type 04 record sets the upper half of the address for the data records that
			 // follow: 0800 gives tmp_add 0x08000000.
			 if(record_type == 0x04)  	//扩展段地址（地址最后字节都为0）
			 {
					bStr = HexFile.Substring(i, 4);
					tmp_add = int.Parse(bStr, System.Globalization.NumberStyles.HexNumber);
						tmp_add <<= 16;
					i = i + 4;
			 }
			 else if(record_type == 0x00) //数据
			 {
				   
					// Each data byte goes to tmp_add + record address + its position, less the
					// base. With tmp_add 0x08000000 and record address 4010, the first byte lands
					// at index 0x10.
					for(int j = 0; j < len; j++)
					{
						bStr = HexFile.Substring(i, 2);
						i = i + 2;
								
						 address = tmp_add + bin_add;
					if(address < 0x08004000){ MessageBox.Show("Not STM32 Hex File"); FileLoaded=false; return retBuffer;}
					if(address - 0x08004000 >= retBuffer.Length){ MessageBox.Show("hex length Err!"); FileLoaded=false; return retBuffer;}
					retBuffer[address - 0x08004000] = (byte)int.Parse(bStr, System.Globalization.NumberStyles.HexNumber);
					bin_add++;
					}
					// The record's two checksum characters are stepped over.
					bStr = HexFile.Substring(i, 2);
					i = i + 2;
					
					// address is now one past the record's last byte, relative to the base, so
					// max_add ends as the highest such end. A 16-byte record at index 0x10 gives
					// 0x20.
					address = tmp_add + bin_add - 0x08004000;

					if(max_add <= address)
						max_add = address;
					
				
			}
		  }
		  i++;
		}
        }
        catch(Exception exc) when (exc is FormatException || exc is ArgumentOutOfRangeException)
        {
			MessageBox.Show("Err hex");
			FileLoaded=false;
			return retBuffer;
        }

		// This rounds up to a multiple of 1024: 5000 becomes 5120, and 4096 stays 4096. The extra
		// bytes are sent as 0xFF.
		max_add += (1024 - max_add % 1024) % 1024;
		// 114688 bytes is 112 blocks of 1024. A larger image, or one without data, is refused and
		// FileLoaded is cleared.
		if(max_add == 0 || max_add>114688)
		{
		   MessageBox.Show("hex length Err!");
		   FileLoaded=false;
		   return retBuffer;
		}
		
		bin_add = 0;
		FileLoaded=true;
		 
		return retBuffer;

		}
		
		
		
		/// <summary>
		/// Gives the port the window handle once it exists, before the base handling runs.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
		usb.RegisterHandle(this.Handle); 
		base.OnHandleCreated (e);
		}
		/// <summary>
		/// The form handles each window message first, then passes it to the port's ParseMessages.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
		base.WndProc (ref m);
		usb.ParseMessages(m.Msg, m.WParam);
		}

		/// <summary>
		/// Marks the device found, shows the connected icon, and restarts timer1's sequence at
		/// status 1 for slot 0. System settings are read first, then machine IDs, before regular
		/// polling begins.
		/// </summary>
		private void usb_OnSpecifiedDeviceArrived(object sender, System.EventArgs e)
		{
		ChargeData.DeviceFounded = true;
		label_usbstate.Image = ResourceImage.Usb_Connect;	
		ChargeData.sendCmdStatus = 1;
		ChargeData.soldId = 0;
		waitAck = false;
		
		timer1.Start() ;
		sysForm.usbon=true;
		}
		/// <summary>
		/// Marks the device gone and stops timer1; timer2 and timer3 are left as they are.
		/// </summary>
		private void usb_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
		{
		ChargeData.DeviceFounded = false;
		label_usbstate.Image = ResourceImage.Usb_NotConnect;	
		timer1.Stop();
		sysForm.usbon=false;
		}
		/// <summary>
		/// Any HID arrival triggers a search for the specific device while none is known.
		/// </summary>
		private void usb_OnDeviceArrived(object sender, System.EventArgs e)
		{
			if(!ChargeData.DeviceFounded)
			usbSendConnectData();
		}
		
		/// <summary>
		/// Sets the IDs again and asks the port to check for the device. Exceptions are shown in a
		/// message box, not thrown.
		/// </summary>
		private void usbSendConnectData()
		{
		       if(!ChargeData.DeviceFounded)
			{
				try 
				{
				usb.ProductId = 0x0001;
				usb.VendorId = 0x0000 ;
				usb.CheckDevicePresent();
				}
			 catch (Exception err)
				{
				MessageBox.Show (err.ToString());
				}
			}
		}

		/// <summary>
		/// Only re-invokes itself on the UI thread. The handling of the device leaving is in
		/// usb_OnSpecifiedDeviceRemoved.
		/// </summary>
		private void usb_OnDeviceRemoved(object sender, System.EventArgs e)
		{
			if(this.InvokeRequired == true)
				this.Invoke(new EventHandler(usb_OnDeviceRemoved), new object[]{sender,e});
			return;
		}
		
		/// <summary>
		/// Runs on the UI thread: when called from another thread, it re-invokes itself through
		/// Invoke and logs any failure to the console. There it counts the packet, copies the first
		/// 33 bytes into inPacket and sets ChargeData.dataReceived for timer2 or timer3. A newer
		/// report overwrites one not yet read.
		/// </summary>
		private void usb_OnDataRecieved(object sender, UsbLibrary.DataRecievedEventArgs args)
		{   
	         int i;
		    

		if(this.InvokeRequired)
		{
			try
			{
				this.Invoke(new UsbLibrary.DataRecievedEventHandler(usb_OnDataRecieved),new object[] {sender, args});
			}
			catch(Exception err)
			{
			   Console.WriteLine(err.ToString());
			}
		}
		else
		{
			packet_counter++;
			for(i = 0; i < 33; i++)
			{
				inPacket[i] = args.data[i];
			}
		        ChargeData.dataReceived = true; 
			
		          
		}
 

		}
		
		private void usb_OnDataSend(object sender, System.EventArgs e)
		{
		}
		
		
		
/// <summary>
/// Builds and sends a framed charger command for slot Solt. The frame is byte 0 as zero,
/// UART_DATA_START, a length byte, the command, 0, the slot, a command-specific payload, a one-byte
/// checksum and two 0xFF. The checksum is the byte sum from the command to the end of the payload,
/// modulo 256. Returns false only when no device has been found, and clears dataReceived before
/// sending so a stale reply is not taken for this one.
/// </summary>
bool Send_USB_CMD(int Solt,byte CMD)
{
	int j = 0;
	int i,j_end;
	byte check_sum;
	
	if(!ChargeData.DeviceFounded)
		return false;
	
	outPacket[j++]=0x00;
	outPacket[j++]=UART_DATA_START;
	// Placeholder length, filled in once the payload size is known.
	outPacket[j++]=0x00;
	outPacket[j++]=CMD;
	outPacket[j++]=0x00;

	outPacket[j++]=(byte)Solt;

   switch(CMD)
	{
		// Start payload, 18 bytes: type, cells, mode, charge and discharge current as high then
		// low byte (5000 gives 19, 136), cycle count and delay, cycle way, peak sense, pack cut
		// and end voltage, trickle value, and repeat-peak count.
		case CMD_PHONE_TO_MCU_START_CHARGER:
			outPacket[j++] = (byte)ChargeData.Type[Solt];
			outPacket[j++] = (byte)ChargeData.Cells[Solt];
			outPacket[j++] = (byte)ChargeData.Mode[Solt];

	    	outPacket[j++] = (byte)(ChargeData.Cur[Solt]/256);
	    	outPacket[j++] = (byte)(ChargeData.Cur[Solt]%256);
	    	
	    	outPacket[j++] = (byte)(ChargeData.dCur[Solt]/256);
	    	outPacket[j++] = (byte)(ChargeData.dCur[Solt]%256);
		outPacket[j++] = (byte)ChargeData.Cycle_Count[Solt];
		outPacket[j++] = (byte)ChargeData.Cycle_Delay[Solt];
		outPacket[j++] = (byte)ChargeData.advCycway;
		outPacket[j++] = (byte)ChargeData.Peak_Sense[Solt];

		// Pack cut voltage is the per-cell value for the type times the cell count. Type 0 with 3
		// cells gives 3200 × 3 = 9600, sent as 37, 128.
		outPacket[j++] = (byte)(ChargeData.advCutV[ChargeData.Type[Solt]]*ChargeData.Cells[Solt]/256);
		outPacket[j++] = (byte)(ChargeData.advCutV[ChargeData.Type[Solt]]*ChargeData.Cells[Solt]%256);

		if(ChargeData.advEndV[6]>2450) //RESET END_V
			ChargeData.advEndV[6]=2400;
			
		outPacket[j++] = (byte)(ChargeData.advEndV[ChargeData.Type[Solt]]*ChargeData.Cells[Solt]/256);
		outPacket[j++] = (byte)(ChargeData.advEndV[ChargeData.Type[Solt]]*ChargeData.Cells[Solt]%256);
		
		outPacket[j++] = (byte)(ChargeData.advTrick/256);
		outPacket[j++] = (byte)(ChargeData.advTrick%256);
		
		outPacket[j++] = (byte)(ChargeData.RPeak_Count[Solt]);
		
		break;
		
		// Settings payload, 15 bytes. Sys_CutTime is sent divided by 10 in one byte, so 120 goes
		// as 12, and the byte casts keep only the low byte of the other values.
		case  CMD_PHONE_TO_MCU_SYSTEM_SET_SAVE:
		outPacket[j++] = (byte)ChargeData.Sys_bKeyBeep[Solt];
		outPacket[j++] = (byte)ChargeData.Sys_bBuzzer[Solt];
		outPacket[j++] = (byte)ChargeData.Sys_bCapCut[Solt];
		outPacket[j++] = (byte)ChargeData.Sys_bTimeCut[Solt];
		outPacket[j++] = (byte)ChargeData.Sys_tUnit[Solt];
		
	    	outPacket[j++] = (byte)(ChargeData.Sys_CutCap[Solt]/256);
	    	outPacket[j++] = (byte)(ChargeData.Sys_CutCap[Solt]%256);
	    
	    	outPacket[j++] = (byte)(ChargeData.Sys_CutTime[Solt]/10);
	    	outPacket[j++] = (byte)(ChargeData.Sys_CutTem[Solt]);
	    
	    	outPacket[j++] = (byte)(ChargeData.Sys_RestTime[Solt]);
	    	outPacket[j++] = (byte)(ChargeData.Sys_DC_Min[Solt]);
		outPacket[j++] = (byte)(ChargeData.Sys_NiMH_Sense[Solt]);
		outPacket[j++] = (byte)(ChargeData.Sys_NiCD_Sense[Solt]);
		outPacket[j++] = (byte)(ChargeData.Sys_AC_Power[Solt]);
		outPacket[j++] = (byte)ChargeData.Sys_bTempCut[Solt];
		break;

		// TAKE_DATA, and the commands without a case here, carry no payload.
		case CMD_PHONE_TO_MCU_TAKE_DATA:
		break;
	}
	j_end = j;
	check_sum = 0;
	// With no payload, as for TAKE_DATA on slot 1, the sum is 0x55 + 0 + 1 = 0x56, the length byte
	// is 4, and the frame ends at byte 8. A start frame has length 22 and its checksum at byte 24.
	for(i=3;i<j_end;i++)
		check_sum += outPacket[i];
	
	outPacket[2] = (byte)(j - 2);	//发送的数据数量(不包括 '0x00' and checksum and结束符(最后两个0XFF)
	                            
	outPacket[j++]=(byte)check_sum;
	
	outPacket[j++]=DATA_END1;
	outPacket[j++]=DATA_END2;
	
	ChargeData.dataReceived = false;
	usb.SpecifiedDevice.SendData(outPacket); 
	return true;
}		
		/// <summary>
		/// Sends at most one request per tick, chosen by priority. First comes a stop for any slot
		/// the device reports as working (state 1 or 2) while the app has no charge running there.
		/// Then come the step sequence in ChargeData.sendCmdStatus, queued settings writes, and
		/// status polling. While either slot charges, a TAKE_DATA request goes out. timer2 handles
		/// the replies, and most branches start it.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			bool flag=false;
			if (ChargeData.bWork[0]==1 || ChargeData.bWork[0]==2) 
			{
				if(!ChargeData.bcharge[0]) 
				{ 
				  flag=Send_USB_CMD(0,CMD_PHONE_TO_MCU_STOP_CHARGER);
				  ChargeData.bWork[0] = 0;
				  return;
				}
			}
			if (ChargeData.bWork[1]==1 || ChargeData.bWork[1]==2) 
			   {
				if(!ChargeData.bcharge[1])
				{
				  flag=Send_USB_CMD(1,CMD_PHONE_TO_MCU_STOP_CHARGER);
				  ChargeData.bWork[1] = 0;
				  return;
				}
		   	   }
		// Sequence states: 1 reads both slots' system settings and then goes to 4, and 2 reads
		// both slots' status and then goes to 4. State 4 reads the machine ID from both slots,
		// then goes to 0 and turns on status polling. State 3 reloads system settings and reports
		// success. soldId walks through 0 then 1, and the next slot is asked only after the
		// previous reply cleared waitAck.
		if(ChargeData.sendCmdStatus == 1)
		{
			/* ask the machine 's information
			 */
			if(!waitAck && ChargeData.soldId < 2)
			{
				waitAck = true;
				timeout = 0;
				timer2.Start();
				Send_USB_CMD(ChargeData.soldId++,CMD_PHONE_TO_MCU_SYSTEM_FEED);
				this.sysForm.initflag=true;
			}
			if(ChargeData.soldId >= 2 && !waitAck)
			{
				ChargeData.soldId = 0;
				ChargeData.sendCmdStatus = 4;
				return;
			}
			// The sending tick already counts 1, so the fifth count comes four ticks later, about
			// 2 s. The state then drops to 0 and the sequence is abandoned with waitAck still set.
			if(waitAck)
			{
				if(++timeout >= 5)
				{
					ChargeData.sendCmdStatus = 0;
				}
			}


		}
		else if(ChargeData.sendCmdStatus == 2)
		{
		
			/*
				ask the machine 's values
			 */
			if(!waitAck && ChargeData.soldId < 2)
			{
				waitAck = true;
				timeout = 0;
				timer2.Start();
				Send_USB_CMD(ChargeData.soldId++,CMD_PHONE_TO_MCU_STATUS_FEED);
			}
			if(ChargeData.soldId >= 2 && !waitAck)
			{
				ChargeData.soldId = 0;
				ChargeData.sendCmdStatus = 4;
				return;
			}
			if(waitAck)
			{
				if(++timeout >= 5)
				{
					ChargeData.sendCmdStatus = 0;
				}
			}



		}
		else if(ChargeData.sendCmdStatus == 4)
		{
			if(!waitAck && ChargeData.soldId < 2)
			{
				waitAck = true;
				timeout = 0;
				timer2.Start();
				
				Send_USB_CMD(ChargeData.soldId++,CMD_PHONE_TO_MCU_MACHINE_ID);

			}
			if(ChargeData.soldId >= 2 && !waitAck)
			{
				ChargeData.soldId = 0;
				ChargeData.sendCmdStatus = 0;
				ChargeData.getStatusFlag = true;
				return;
			}
			if(waitAck)
			{
				if(++timeout >= 5)
				{
					ChargeData.sendCmdStatus = 0;
				}
			}

		}
		else if(ChargeData.sendCmdStatus == 3)
		{
			/*
				加载数据
			 */
			if(!waitAck && ChargeData.soldId <2)
			{
				waitAck = true;
				timeout = 0;
				timer2.Start();
				Send_USB_CMD(ChargeData.soldId++, CMD_PHONE_TO_MCU_SYSTEM_FEED);
			}
			if(ChargeData.soldId >= 2 && !waitAck)
			{
				ChargeData.soldId = 0;
				ChargeData.sendCmdStatus = 0;
				MessageBox.Show("Load Data OK!");
				return;
			}
			// Here a timeout also stops timer1 and clears waitAck, so polling stays off until
			// timer1 is started again.
			if(waitAck)
			{
				if(++timeout >= 5)
				{
					ChargeData.sendCmdStatus = 0;
	                                timer1.Stop();
					MessageBox.Show("error,check USB connector!");
					waitAck=false;
				}
			}

		}
				 else if(ChargeData.writeSetingValue)
				{       
                 		            // Settings are written one slot per tick without waiting for a
                 		            // reply: slot 0 on one tick and slot 1 on the next. The flag
                 		            // then clears and a message reports the outcome.
                 		            timer2.Start();
					
					flag=Send_USB_CMD(ChargeData.soldId++, CMD_PHONE_TO_MCU_SYSTEM_SET_SAVE);
					if(!flag || ChargeData.soldId>=2)
					{	
						ChargeData.soldId = 0;
						ChargeData.writeSetingValue = false;
						if(!flag)
						{ 
						      MessageBox.Show("error,check USB connector!");
						}
						else
						MessageBox.Show("Send Data OK!");
					}
				}
				else if(ChargeData.getStatusFlag && !ChargeData.updating)
				{
					/*
						获取显示各路状态
						A reply lost for 5 ticks is given up, so the next request goes out. No request
						goes out during a firmware update, whose replies it would take.
	 				 */
					if(!waitAck && ChargeData.soldId < 2)
					{
						waitAck = true;
						timeout = 0;
						timer2.Start();
						Send_USB_CMD(ChargeData.soldId%2,CMD_PHONE_TO_MCU_STATUS_FEED);
						ChargeData.soldId++;
					}
					if(ChargeData.soldId >= 2 && !waitAck)
					{
						ChargeData.soldId = 0;
						return;
					}
					if(waitAck)
					{
						if(++timeout >= 5)
						{
							waitAck = false;
							return;
						}
					}

				}
				else if (ChargeData.bcharge[0] || ChargeData.bcharge[1])    //充电状态
				{
					// While charging, each tick requests one slot's record, alternating by soldId
					// % 2 because soldId keeps counting in this branch. A false return means no
					// device, and polling stops.
					flag=Send_USB_CMD(ChargeData.soldId%2,CMD_PHONE_TO_MCU_TAKE_DATA);     
					ChargeData.soldId++;
					timer2.Start();					//开始计数
					if(!flag) 
					{      
						timer1.Stop();
						return;
					}
					
					ChargeData.dataReceived=false;
				}
	
		}
		
		/// <summary>
		/// Handles the reply in inPacket once per flag, with the reply kind taken from byte 1. The
		/// framed machine-ID reply is tested first, because it has UART_DATA_START in byte 1 and
		/// the command in byte 3. The status, settings and ID handlers clear waitAck, which lets
		/// timer1 send its next request.
		/// </summary>
		private void timer2_Tick(object sender, EventArgs e)        //读取数据
		{      
			
		if(ChargeData.dataReceived)
		{
			ChargeData.dataReceived= false;

			if(inPacket[1] == UART_DATA_START && inPacket[3] == CMD_PHONE_TO_MCU_MACHINE_ID)
			{
				Get_Machine_ID_2();
			}
			else if(inPacket[1] ==  240) 
			{
			                // A byte-1 value of 240 is answered with a message unless a settings
			                // write is in progress, since that write reports on its own.
			                if(!ChargeData.writeSetingValue)
							{
								MessageBox.Show("OK!");
							}
							
			}
			else if(inPacket[1] == CMD_PHONE_TO_MCU_STATUS_FEED)	 //单路充电器状态
			{
				// Byte 2 names the slot in both status and settings replies.
				int chNo=inPacket[2];	
			    Get_Charge_Data(chNo);
				
				
				
			}
			else if(inPacket[1] == CMD_PHONE_TO_MCU_SYSTEM_FEED)	//系统设置输出
			{
			   int chNo=inPacket[2];
			   Get_System_Data(chNo);
				    
			}
			else if(inPacket[1] == CMD_PHONE_TO_MCU_MACHINE_ID)
			{
                                Get_Machine_ID();
				check_Machin_Data=true;
			}

			else if(inPacket[1] == CMD_PHONE_TO_MCU_TAKE_DATA)	//本次记录数据
			{
				 Get_B6DUO_ChargeInfo();
			}
			
		}	
         		                   
		}
		/// <summary>
		/// Parses a status reply for slot i. Byte 3 is the work state, and cell voltages follow
		/// from byte 4 as big-endian pairs: 7 cells for core type "100123" and 6 otherwise. It then
		/// sets slider limits by core type, taking them from bytes 30 and 31 for other types, shows
		/// each cell, and clears waitAck.
		/// </summary>
		private void Get_Charge_Data(int i)
		{
		int j = 3;
			
			ChargeData.bWork[i] = inPacket[j++];
			
			// C# evaluates the two inPacket reads left to right, so the earlier byte is the high
			// one: 0x0E then 0x80 gives 3712.
			if(Machine_info.core_type=="100123")
			{	for(int k=0;k<7;k++)
					ChargeData.vCell[i, k] = inPacket[j++] * 256 + inPacket[j++];
			}
		     else
		 	{	for(int k=0;k<6;k++)
					ChargeData.vCell[i, k] = inPacket[j++] * 256 + inPacket[j++];
		
		 	}			 
			if(i==0)
			{
			  if(Machine_info.core_type=="100123")
			    {
			      sysForm.colorSlider_1SetACMaxPower.Maximum=400;
				  sysForm.colorSlider_1SetACMaxPower.Minimum=200;
				  chgForm.colorSlider_1SetCurrent.Maximum=200;
				  chgForm.colorSlider_1SetDisCurrent.Maximum=50;
				  
				  // Cell count limit by battery type for this core: types 0 to 3 allow 7, types 4
				  // and 5 allow 18, and the rest allow 12.
				  if(ChargeData.Type[0] <4) chgForm.colorSlider_1SetCell.Maximum = 7 ;
				  else if(ChargeData.Type[0]<6)  chgForm.colorSlider_1SetCell.Maximum = 18;
				        else chgForm.colorSlider_1SetCell.Maximum = 12;
				 
			    }
			    else  if(Machine_info.core_type=="100097")
				{
				   chgForm.colorSlider_1SetCurrent.Maximum=200;
				   chgForm.colorSlider_1SetDisCurrent.Maximum=50;
				   
				}
				else if(Machine_info.core_type=="100125")
				{
				    chgForm.colorSlider_1SetCurrent.Maximum=100;
				    chgForm.colorSlider_1SetDisCurrent.Maximum=20;
				}
				 else
				{
			 	   chgForm.colorSlider_1SetCurrent.Maximum=inPacket[30];
				   chgForm.colorSlider_1SetDisCurrent.Maximum=inPacket[31];
				}	   
				 
			}
			else if(i==1)
			{if(Machine_info.core_type=="100123")
			  {
				 sysForm.colorSlider_2SetACMaxPower.Maximum = 200;
				 sysForm.colorSlider_2SetACMaxPower.Minimum = 0; 
				 chgForm.colorSlider_2SetCurrent.Maximum=200;
				 chgForm.colorSlider_2SetDisCurrent.Maximum=50;
				 if(ChargeData.Type[1]<4)  chgForm.colorSlider_2SetCell.Maximum = 7;
			   else if(ChargeData.Type[1]<6) chgForm.colorSlider_2SetCell.Maximum = 18;
				     else chgForm.colorSlider_2SetCell.Maximum = 12;
			  }
			   else if(Machine_info.core_type=="100097") 
				 {chgForm.colorSlider_2SetCurrent.Maximum=100;
				  chgForm.colorSlider_2SetDisCurrent.Maximum=50;
				 
				 }
					else if(Machine_info.core_type=="100125") 
				 {chgForm.colorSlider_2SetCurrent.Maximum=100;
				  chgForm.colorSlider_2SetDisCurrent.Maximum=20;
				 
				 }
			   else
			 {
			 
				   chgForm.colorSlider_2SetCurrent.Maximum=inPacket[30];
				   chgForm.colorSlider_2SetDisCurrent.Maximum=inPacket[31];
			
			}
				   
			}
		
            if(i==0)
			{
			   // A cell shows in volts with two decimals only when above 2500, so 3712 shows as
			   // 3.71 V; otherwise it reads 0.00 V in grey.
			   if(ChargeData.vCell[0,0] > 2500)
		    	{
				chgForm.label_1Cell1.Text = (ChargeData.vCell[0 , 0]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell1.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
	    		{
		    		chgForm.label_1Cell1.Text = "0.00 V" ;
				chgForm.label_1Cell1.ForeColor=Color.FromArgb(0x66,0X66,0X66);
	    		}
			   
			    if(ChargeData.vCell[0 , 1] > 2500)
		    	{
				chgForm.label_1Cell2.Text = (ChargeData.vCell[0 , 1]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell2.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
		    	{
		    		chgForm.label_1Cell2.Text = "0.00 V" ;
				chgForm.label_1Cell2.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    	}
			   
			    if(ChargeData.vCell[0 , 2] > 2500)
		    	{
				chgForm.label_1Cell3.Text = (ChargeData.vCell[0 , 2]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell3.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
		    	{
		    		chgForm.label_1Cell3.Text = "0.00 V" ;
				chgForm.label_1Cell3.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    	}
			   
			    if(ChargeData.vCell[0 , 3] > 2500)
		    	{
				chgForm.label_1Cell4.Text = (ChargeData.vCell[0 , 3]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell4.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
		    	{
		    		chgForm.label_1Cell4.Text = "0.00 V" ;
				chgForm.label_1Cell4.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    	}
			   
			   if(ChargeData.vCell[0 , 4] > 2500)
		    	{
				chgForm.label_1Cell5.Text = (ChargeData.vCell[0 , 4]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell5.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
		    	{
		    		chgForm.label_1Cell5.Text = "0.00 V" ;
				chgForm.label_1Cell5.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    	}
			   
			    if(ChargeData.vCell[0 , 5] > 2500)
		    	{
				chgForm.label_1Cell6.Text = (ChargeData.vCell[0 , 5]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell6.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
		    	{
		    		chgForm.label_1Cell6.Text = "0.00 V" ;
				chgForm.label_1Cell6.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    	}
			   if(ChargeData.vCell[0 , 6] > 2500)
		    	{
				chgForm.label_1Cell7.Text = (ChargeData.vCell[0 , 6]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell7.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
		    	{
		    		chgForm.label_1Cell7.Text = "0.00 V" ;
				chgForm.label_1Cell7.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    	}
			}
            if(i==1)
			{
			   if(ChargeData.vCell[1,0] > 2500)
		    	{
				chgForm.label_2Cell1.Text = (ChargeData.vCell[1 , 0]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_2Cell1.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
	    		{
		    		chgForm.label_2Cell1.Text = "0.00 V" ;
				chgForm.label_2Cell1.ForeColor=Color.FromArgb(0x66,0X66,0X66);
	    		}
			   
			    if(ChargeData.vCell[1 , 1] > 2500)
		    	{
				chgForm.label_2Cell2.Text = (ChargeData.vCell[1 , 1]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_2Cell2.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
		    	{
		    		chgForm.label_2Cell2.Text = "0.00 V" ;
				chgForm.label_2Cell2.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    	}
			   
			    if(ChargeData.vCell[1 , 2] > 2500)
		    	{
				chgForm.label_2Cell3.Text = (ChargeData.vCell[1 , 2]*1.0 / 1000).ToString("0.00") +" V" ;
				chgForm.label_2Cell3.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
		    	{
		    		chgForm.label_2Cell3.Text = "0.00 V" ;
				chgForm.label_2Cell3.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    	}
			   
			    if(ChargeData.vCell[1 , 3] > 2500)
		    	{
				chgForm.label_2Cell4.Text = (ChargeData.vCell[1 , 3]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_2Cell4.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
		    	{
		    		chgForm.label_2Cell4.Text = "0.00 V" ;
				chgForm.label_2Cell4.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    	}
			   
			   if(ChargeData.vCell[1 , 4] > 2500)
		    	{
				chgForm.label_2Cell5.Text = (ChargeData.vCell[1 , 4]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_2Cell5.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
		    	{
		    		chgForm.label_2Cell5.Text = "0.00 V" ;
				chgForm.label_2Cell5.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    	}
			   
			    if(ChargeData.vCell[1 , 5] > 2500)
		    	{
				chgForm.label_2Cell6.Text = (ChargeData.vCell[1 , 5]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_2Cell6.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
		    	{
		    		chgForm.label_2Cell6.Text = "0.00 V" ;
				chgForm.label_2Cell6.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    	}
				
				if(ChargeData.vCell[1 , 6] > 2500)
		    	{
				chgForm.label_2Cell7.Text = (ChargeData.vCell[1 , 6]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_2Cell7.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    	}
				else
		    	{
		    		chgForm.label_2Cell7.Text = "0.00 V" ;
				chgForm.label_2Cell7.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    	}
			  
			}
			
			waitAck = false;
		 
		}
		
		
		/// <summary>
		/// Parses a settings reply for slot i. Single bytes start at byte 3, and cut capacity and
		/// cut time are big-endian pairs. Small values are then raised to minimums (cut time 10,
		/// capacity 1, DC minimum 10, both sense values 1), the values are shown on the system
		/// page, and waitAck is cleared.
		/// </summary>
		private void Get_System_Data(int i)
		{	int j = 3;

			ChargeData.Sys_bKeyBeep[i] = inPacket[j++]; //byte 3
			ChargeData.Sys_bBuzzer[i] = inPacket[j++];	//byte 4
			ChargeData.Sys_bCapCut[i] = inPacket[j++];	//byte 5
			ChargeData.Sys_bTimeCut[i] = inPacket[j++]; //byte 6
			ChargeData.Sys_tUnit[i] = inPacket[j++];		//byte 7
			
			ChargeData.Sys_CutCap[i] = inPacket[j++] * 256 + inPacket[j++]; //byte 8 9
			ChargeData.Sys_CutTime[i] = inPacket[j++] * 256 + inPacket[j++];	//byteA byteB
			ChargeData.Sys_CutTem[i] = inPacket[j++];							//byteC
			ChargeData.Sys_RestTime[i] = inPacket[j++];             		    //byteD
			ChargeData.Sys_DC_Min[i] = inPacket[j++];							//byteE
			ChargeData.Sys_NiMH_Sense[i] = inPacket[j++];						//byteF
			ChargeData.Sys_NiCD_Sense[i] = inPacket[j++];						//byte10
			ChargeData.Sys_AC_Power[i] = inPacket[j++];							//byte11
            ChargeData.Sys_bTempCut[i] = inPacket[j++];     					//byte12
			if(ChargeData.Sys_CutTime[i] <= 10) ChargeData.Sys_CutTime[i] = 10;
			if(ChargeData.Sys_CutCap[i] < 1) ChargeData.Sys_CutCap[i] = 1;
			if(ChargeData.Sys_DC_Min[i] < 10) ChargeData.Sys_DC_Min[i] = 10;
			if(ChargeData.Sys_NiMH_Sense[i] < 1) ChargeData.Sys_NiMH_Sense[i] = 1;
			if(ChargeData.Sys_NiCD_Sense[i] < 1) ChargeData.Sys_NiCD_Sense[i] = 1;
			Set_B6DUO_System_Data(i);
			waitAck = false;
		}
		
		/*写系统设置界面控件*/
		private void Set_B6DUO_System_Data(int i)
		{
		
		  // Copies slot i's stored settings to the system page. Each flag sets its switch, and
		  // values go to their sliders after further clamping: cut temperature at least 20, rest
		  // time at least 1, sense values at least 3. Cut capacity shows in hundreds, so 5000
		  // shows as 50.
		  if(i==0)
		  {				
				if(ChargeData.Sys_bKeyBeep[i] == 0)  
					sysForm.switchButton_1SetKeyBeep.Value=false;
				else
					sysForm.switchButton_1SetKeyBeep.Value=true;
				
				if(ChargeData.Sys_bBuzzer[i] == 0)  
					sysForm.switchButton_1SetBuzzer.Value=false;
				else
					sysForm.switchButton_1SetBuzzer.Value=true;
				
				if(ChargeData.Sys_bCapCut[i] == 0)  
					sysForm.switchButton_1SetCutCapacity.Value=false;
				else
					sysForm.switchButton_1SetCutCapacity.Value=true;
				
				if(ChargeData.Sys_bTimeCut[i] == 0)  //截至时间
					sysForm.switchButton_1SetCutTime.Value=false;
				else
					sysForm.switchButton_1SetCutTime.Value=true;
				
				if(ChargeData.Sys_bTempCut[i] == 0)  
					sysForm.switchButton_1SetCutTemp.Value=false;
				else
					sysForm.switchButton_1SetCutTemp.Value=true;

				if(sysForm.switchButton_1SetCutCapacity.Value)
		    	sysForm.colorSlider_1SetCutCapacity.Value = ChargeData.Sys_CutCap[i] / 100;			//截至容量
                if(ChargeData.Sys_CutTime[i] <= 10) ChargeData.Sys_CutTime[i] = 10;
				// For slot 0, exceptions from setting the cut time and the AC power are caught and
				// shown together with the value that caused them.
				try
				   {
				        sysForm.colorSlider_1SetCutTime.Value = ChargeData.Sys_CutTime[i];  
				   }
				   catch(Exception exc)
				   {
				   		MessageBox.Show(exc.Message+Convert.ToString(ChargeData.Sys_CutTime[i]));
				   }
				if(ChargeData.Sys_CutTem[i] < 20)	ChargeData.Sys_CutTem[i] = 20;           //可调温度在20~80之间

				 if(sysForm.switchButton_1SetCutTemp.Value)
		    	sysForm.colorSlider_1SetCutTemp.Value = ChargeData.Sys_CutTem[i];
				
				
                if(ChargeData.Sys_RestTime[i] < 1) ChargeData.Sys_RestTime[i] = 1;
				    sysForm.colorSlider_1SetCycRestTime.Value = ChargeData.Sys_RestTime[i]; 
					sysForm.colorSlider_1DCInputLow.Value =ChargeData.Sys_DC_Min[i];//DC禁止电压
					 
                   if(ChargeData.Sys_NiMH_Sense[i] < 3) ChargeData.Sys_NiMH_Sense[i] = 3;
				   sysForm.colorSlider_1SetNiMHDetalV.Value = ChargeData.Sys_NiMH_Sense[i];
				   
                   if(ChargeData.Sys_NiCD_Sense[i] < 3) ChargeData.Sys_NiCD_Sense[i] = 3;
				   sysForm.colorSlider_1SetNiCDDetalV.Value = ChargeData.Sys_NiCD_Sense[i];
                	try{
			    // For core type "100123", the AC power is raised to at least 200, the Minimum that
			    // this core's slider gets in Get_Charge_Data and the ID parsers.
			    if(Machine_info.core_type=="100123" && ChargeData.Sys_AC_Power[i]<200) ChargeData.Sys_AC_Power[i]=200;
				   sysForm.colorSlider_1SetACMaxPower.Value =ChargeData.Sys_AC_Power[i];         //交流最大功率
			      }
				catch(Exception exp)
				 {MessageBox.Show(exp.Message+ChargeData.Sys_AC_Power[i]);
				 }
			}
			
			if(i==1)
		    {
					if(ChargeData.Sys_bKeyBeep[i] == 0) 
					sysForm.switchButton_2SetKeyBeep.Value=false;
				else
					sysForm.switchButton_2SetKeyBeep.Value=true;
				
				if(ChargeData.Sys_bBuzzer[i] == 0) 
					sysForm.switchButton_2SetBuzzer.Value=false;
				else
					sysForm.switchButton_2SetBuzzer.Value=true;
				
				if(ChargeData.Sys_bCapCut[i] == 0) 
					sysForm.switchButton_2SetCutCapacity.Value=false;
				else
					sysForm.switchButton_2SetCutCapacity.Value=true;
				
				if(ChargeData.Sys_bTimeCut[i] == 0)  
					sysForm.switchButton_2SetCutTime.Value=false;
				else
					sysForm.switchButton_2SetCutTime.Value=true;
				
				if(ChargeData.Sys_bTempCut[i] == 0)  
					sysForm.switchButton_2SetCutTemp.Value=false;
				else
					sysForm.switchButton_2SetCutTemp.Value=true;

				if(sysForm.switchButton_2SetCutCapacity.Value)
		    	sysForm.colorSlider_2SetCutCapacity.Value = ChargeData.Sys_CutCap[i] / 100;			//截至容量
                if(ChargeData.Sys_CutTime[i] <= 10) ChargeData.Sys_CutTime[i] = 10;
				sysForm.colorSlider_2SetCutTime.Value = ChargeData.Sys_CutTime[i];
				if(ChargeData.Sys_CutTem[i] < 20)	ChargeData.Sys_CutTem[i] = 20;           //可调温度在20~80之间

		    	if(sysForm.switchButton_2SetCutTime.Value)
				sysForm.colorSlider_2SetCutTemp.Value = ChargeData.Sys_CutTem[i];
				
                if(ChargeData.Sys_RestTime[i] < 1) ChargeData.Sys_RestTime[i] = 1;
				    sysForm.colorSlider_2SetCycRestTime.Value = ChargeData.Sys_RestTime[i]; 
				
                if(ChargeData.Sys_NiCD_Sense[i] < 3) ChargeData.Sys_NiCD_Sense[i] = 3;
				    sysForm.colorSlider_2DCInputLow.Value =ChargeData.Sys_DC_Min[i];//DC禁止电压
					 
                if(ChargeData.Sys_NiMH_Sense[i] < 3) ChargeData.Sys_NiMH_Sense[i] = 3;
				    sysForm.colorSlider_2SetNiMHDetalV.Value = ChargeData.Sys_NiMH_Sense[i];
				   
                sysForm.colorSlider_2SetNiCDDetalV.Value = ChargeData.Sys_NiCD_Sense[i];
			
			    sysForm.colorSlider_2SetACMaxPower.Value =ChargeData.Sys_AC_Power[i];         //交流最大功率
			}
		}
		
		
  /// <summary>
  /// Parses the framed machine-ID reply, whose fields sit four bytes later than in Get_Machine_ID:
  /// the core type is in bytes 6 to 11 and the version in bytes 17 and 18. It fills Machine_info,
  /// builds machine_id, shows the version, and adjusts labels and slider ranges for the listed core
  /// types; any other type leaves them unchanged.
  /// </summary>
  private void Get_Machine_ID_2()
  {
	byte check=0;
	string str="";

	Machine_info.core_type=System.Text.Encoding.ASCII.GetString(inPacket, 6, 6);	//byte 7 ~ byte 12
	Machine_info.upgrade_type = inPacket[12];							//byte 13

	Machine_info.is_encrypt = inPacket[13] == 0x01;					//byte 14

	Machine_info.customer_id  = inPacket[14] * 256 + inPacket[15];
	Machine_info.language_id = inPacket[16];	//byte 17
	// The version is the whole part plus hundredths, so 3 and 4 give 3.04.
	Machine_info.software_version = inPacket[17] + inPacket[18] / 100.0f;
	Machine_info.hardware_version = inPacket[19];	//byte 20
	Machine_info.reserved = inPacket[20];
	Machine_info.checksum = inPacket[21];					//byte 22
		

	// machine_id is bytes 6 to 20 as lowercase hex, plus one byte that makes their total a
	// multiple of 256. A sum ending in 0x37 gives c9, since 0x37 + 0xC9 = 0x100.
	for(int i = 6; i < 21; i++)
	{
		str += inPacket[i].ToString("x2");
		check += inPacket[i];
	}

		check = (byte)~check;
		check = (byte)(check + 1);

		str += check.ToString("x2");
 	

	Machine_info.machine_id = str;

	sysForm.label_Version.Text = "Version: "+ Machine_info.software_version.ToString("0.00");
		  // The core type is compared as the 6 ASCII characters read. The same value also picks
		  // the cell count and limits in Get_Charge_Data and Get_B6DUO_ChargeInfo.
		  if(Machine_info.core_type=="100089") 
	  	    {   label_MachineType.Text="RC-D100";
				sysForm.colorSlider_1SetACMaxPower.Maximum=100;
				sysForm.colorSlider_1SetACMaxPower.Minimum=0;
				sysForm.colorSlider_2SetACMaxPower.Maximum=100;
				sysForm.colorSlider_2SetACMaxPower.Minimum=0;
				chgForm.label_1Cell7.Visible=false;
				chgForm.label_1Cell7Caption.Visible=false;
				chgForm.label_2Cell7.Visible=false;
				chgForm.label_2Cell7Caption.Visible=false;
		     }
		  else  if(Machine_info.core_type=="100097") 
		      {     label_MachineType.Text="D200";
			        sysForm.colorSlider_1SetACMaxPower.Maximum=200;
		            sysForm.colorSlider_1SetACMaxPower.Minimum=100;
					sysForm.colorSlider_2SetACMaxPower.Maximum=100;
					sysForm.colorSlider_2SetACMaxPower.Minimum=0;
					chgForm.label_1Cell7.Visible=false;
					chgForm.label_1Cell7Caption.Visible=false;
					chgForm.label_2Cell7.Visible=false;
					chgForm.label_2Cell7Caption.Visible=false;
		       }
		        else  if(Machine_info.core_type=="100123") 
		      {    label_MachineType.Text="D400";
			       sysForm.colorSlider_1SetACMaxPower.Maximum=400;
		           sysForm.colorSlider_1SetACMaxPower.Minimum=200;
			       sysForm.colorSlider_2SetACMaxPower.Maximum=200;
				   sysForm.colorSlider_2SetACMaxPower.Minimum=0;
				   if(ChargeData.Type[0]<4)
				   chgForm.colorSlider_1SetCell.Maximum = 7;
				   else if(ChargeData.Type[0]<6)
				   chgForm.colorSlider_1SetCell.Maximum = 18;
				   else chgForm.colorSlider_1SetCell.Maximum = 12;
				   
				   if(ChargeData.Type[1]<4)
				   chgForm.colorSlider_2SetCell.Maximum = 7;
				           else if(ChargeData.Type[1]<6)
				   chgForm.colorSlider_2SetCell.Maximum = 18;
				   else chgForm.colorSlider_2SetCell.Maximum = 12;
				   
				   sysForm.colorSlider_1SetCutTime.Minimum=1;
				   sysForm.colorSlider_2SetCutTime.Minimum=1;
				   sysForm.colorSlider_1SetCutTime.Maximum=720;
				   sysForm.colorSlider_2SetCutTime.Maximum=720;
				   chgForm.colorSlider_2SetCurrent.Maximum=200;
				   chgForm.colorSlider_1SetCurrent.Maximum=200;
				   sysForm.colorSlider_1SetCutTime.MouseWheelBarPartitions=1;
				   sysForm.colorSlider_2SetCutTime.MouseWheelBarPartitions=1;
				   
		       }
		       else  if(Machine_info.core_type=="100131") 
	  	      {   label_MachineType.Text="RC-D100 v2";
				sysForm.colorSlider_1SetACMaxPower.Maximum=100;
				sysForm.colorSlider_1SetACMaxPower.Minimum=0;
				sysForm.colorSlider_2SetACMaxPower.Maximum=100;
				sysForm.colorSlider_2SetACMaxPower.Minimum=0;
				chgForm.label_1Cell7.Visible=false;
				chgForm.label_1Cell7Caption.Visible=false;
				chgForm.label_2Cell7.Visible=false;
				chgForm.label_2Cell7Caption.Visible=false;
		       }
		        else  if(Machine_info.core_type=="100125") 
		      {      label_MachineType.Text="D250";
			       sysForm.colorSlider_1SetACMaxPower.Maximum=120;
            	   sysForm.colorSlider_1SetACMaxPower.Minimum=50;
			       sysForm.colorSlider_2SetACMaxPower.Maximum=120;
				   sysForm.colorSlider_2SetACMaxPower.Minimum=50;
				   chgForm.label_1Cell7.Visible=false;
				   chgForm.label_1Cell7Caption.Visible=false;
				   chgForm.label_2Cell7.Visible=false;
				   chgForm.label_2Cell7Caption.Visible=false;
				   
		       }
		
		
           // initflag, set when timer1 sent the first settings request, is cleared here, and
           // clearing waitAck lets timer1 ask the next slot.
           sysForm.initflag=false;
		   waitAck = false;
	  
  }
  
  /// <summary>
  /// Same parsing as Get_Machine_ID_2, for the reply that has the command in byte 1: core type in
  /// bytes 2 to 7, version in bytes 13 and 14, and the check byte over bytes 2 to 16. For "100123",
  /// this one sets cut capacity 100 to 5000, while the other sets cut time 1 to 720.
  /// </summary>
  private void Get_Machine_ID()
  { 
	byte check = 0;
	string str = "";

	Machine_info.core_type = System.Text.Encoding.ASCII.GetString(inPacket, 2, 6);		//byte 3 ~ byte 8
	Machine_info.upgrade_type = inPacket[8];							//byte 9

	Machine_info.is_encrypt = inPacket[9] == 0x01;					//byte 10

	Machine_info.customer_id  = inPacket[10] * 256 + inPacket[11];
	Machine_info.language_id = inPacket[12];		//byte 13
	Machine_info.software_version = inPacket[13] + inPacket[14] / 100.0f;
	Machine_info.hardware_version = inPacket[15];	//byte 16
	Machine_info.reserved = inPacket[16];
	Machine_info.checksum = inPacket[17];					//byte 18
		

	for(int i = 2; i < 17; i++)
	{
		str += inPacket[i].ToString("x2");
		check += inPacket[i];
	}

		check = (byte)~check;
		check = (byte)(check + 1);

		str += check.ToString("x2");
 	

	Machine_info.machine_id = str;

	sysForm.label_Version.Text = "Version: "+ Machine_info.software_version.ToString("0.00");
	  if(Machine_info.core_type=="100089") 
  	    {label_MachineType.Text="RC-D100";
			sysForm.colorSlider_1SetACMaxPower.Maximum=100;
			sysForm.colorSlider_1SetACMaxPower.Minimum=0;
			sysForm.colorSlider_2SetACMaxPower.Maximum=100;
			sysForm.colorSlider_2SetACMaxPower.Minimum=0;
			chgForm.label_1Cell7.Visible=false;
			chgForm.label_1Cell7Caption.Visible=false;
			chgForm.label_2Cell7.Visible=false;
			chgForm.label_2Cell7Caption.Visible=false;
	    }
	  else  if(Machine_info.core_type=="100097") 
	      {label_MachineType.Text="D200";
	       sysForm.colorSlider_1SetACMaxPower.Maximum=200;
	       sysForm.colorSlider_1SetACMaxPower.Minimum=100;
				sysForm.colorSlider_2SetACMaxPower.Maximum=100;
				sysForm.colorSlider_2SetACMaxPower.Minimum=0;
				chgForm.label_1Cell7.Visible=false;
				chgForm.label_1Cell7Caption.Visible=false;
				chgForm.label_2Cell7.Visible=false;
				chgForm.label_2Cell7Caption.Visible=false;
	       }
	        else  if(Machine_info.core_type=="100123") 
	      {label_MachineType.Text="D400";
		   sysForm.colorSlider_1SetACMaxPower.Maximum=400;
		   sysForm.colorSlider_1SetACMaxPower.Minimum=200;
		   sysForm.colorSlider_2SetACMaxPower.Maximum=200;
		    sysForm.colorSlider_2SetACMaxPower.Minimum=0;
		   chgForm.colorSlider_1SetCurrent.Maximum=200;
		   chgForm.colorSlider_2SetCurrent.Maximum=200;
		   if(ChargeData.Type[0]<4)
		   chgForm.colorSlider_1SetCell.Maximum = 7;
		   else if(ChargeData.Type[0]<6)
		   chgForm.colorSlider_1SetCell.Maximum = 18;
		   else chgForm.colorSlider_1SetCell.Maximum = 12;
				   
	       if(ChargeData.Type[1]<4)
		   chgForm.colorSlider_2SetCell.Maximum = 7;
		   else if(ChargeData.Type[1]<6)
		   chgForm.colorSlider_2SetCell.Maximum = 18;
		   else chgForm.colorSlider_2SetCell.Maximum = 12;
		   
		   sysForm.colorSlider_1SetCutCapacity.Minimum=100;
		   sysForm.colorSlider_1SetCutCapacity.Maximum=5000;
		   sysForm.colorSlider_2SetCutCapacity.Minimum=100;
		   sysForm.colorSlider_2SetCutCapacity.Maximum=5000;
		  } 
		   else  if(Machine_info.core_type=="100131") 
	  	{label_MachineType.Text="RC-D100 v2";
		sysForm.colorSlider_1SetACMaxPower.Maximum=100;
		sysForm.colorSlider_1SetACMaxPower.Minimum=0;
		sysForm.colorSlider_2SetACMaxPower.Maximum=100;
		sysForm.colorSlider_2SetACMaxPower.Minimum=0;
		chgForm.label_1Cell7.Visible=false;
		chgForm.label_1Cell7Caption.Visible=false;
		chgForm.label_2Cell7.Visible=false;
		chgForm.label_2Cell7Caption.Visible=false;
	       }
	        else  if(Machine_info.core_type=="100125") 
	      {label_MachineType.Text="D250";
			sysForm.colorSlider_1SetACMaxPower.Maximum=120;
            sysForm.colorSlider_1SetACMaxPower.Minimum=50;
			sysForm.colorSlider_2SetACMaxPower.Maximum=120;
			sysForm.colorSlider_2SetACMaxPower.Minimum=50;
			chgForm.label_1Cell7.Visible=false;
			chgForm.label_1Cell7Caption.Visible=false;
			chgForm.label_2Cell7.Visible=false;
			chgForm.label_2Cell7Caption.Visible=false;
			
	      }
	
	 
		
	sysForm.initflag=false;
	waitAck = false;
  }
  

  				
		//（读B6充电机显示信息)
private void Get_B6DUO_ChargeInfo()
{
    // Parses a TAKE_DATA record. Byte 2 is the slot, 3 is cellEn and 5 the work state. Bytes 6-7
    // hold time, 8-9 voltage, 10-11 current and 12-13 capacity, byte 15 holds temperature, and
    // cell voltages start at byte 18. It shows errors or completion, plots and labels the readings
    // once display has started, and shows the cells; it does not touch waitAck.
    int chNo;
	int errNo;
	int cellEn;
	double[] disdata=new double[4];
	//---取最新时间 current、voltage、time等数据

	  chNo=inPacket[2];//i是数组的序号,分别存储左右2个充电器的数据
	  
	  ChargeData.bWork[chNo]=inPacket[5];
	  
	  errNo=0;
	  // State 128 gives errNo 1, the first text. State 4 with no error shows FINISH instead.
	  if(ChargeData.bWork[chNo]>=128) errNo=ChargeData.bWork[chNo]-128+1;

	  cellEn=inPacket[3];
	  
	  work_time[chNo]=inPacket[6]*256+inPacket[7];		
	  Voltage[chNo]=inPacket[8]*256+inPacket[9];
	  // The time is reduced by one when above zero, so a raw 2 becomes 1, the value that starts
	  // display below.
	  if (work_time[chNo] > 0)	    work_time[chNo]--;
	  Current[chNo]=inPacket[10]*256+inPacket[11];
 	  Caps[chNo] = inPacket[12] * 256 + inPacket[13];
	  // Temperature is multiplied by ten here and divided by ten for display, so a byte of 35
	  // shows as 35.
	  Batt_Tem[chNo]=inPacket[15]*10;
 //---
 if(chNo==0)
 {
	 
	 if(errNo>0)
	 {
       chgForm.label_1Err.ForeColor=System.Drawing.Color.Red; 
		chgForm.label_1Err.Text="Err: "+error_str_B6DUO[errNo-1];
	  }
	 else if(ChargeData.bWork[0]==4)
	 
	   {
	    chgForm.label_1Err.ForeColor=System.Drawing.Color.Green; 
		chgForm.label_1Err.Text=" FINISH!";
	   }	  
 }
 else if(chNo==1)
 {
	  if(errNo>0)
	{
		chgForm.label_2Err.ForeColor=System.Drawing.Color.Red; 
		chgForm.label_2Err.Text="Err: "+error_str_B6DUO[errNo-1];
	}
	else if(ChargeData.bWork[1]==4)
	  {
	    chgForm.label_2Err.ForeColor=System.Drawing.Color.Green;
		chgForm.label_2Err.Text=" FINISH!";
	  }
 }

 
 
		//---在预充和恒流阶段第一次收到充电机发来的数据
		if (work_time[chNo]==1)
		{	Startdispaly[chNo] = true;
		//开始显示计数，计时；显示
		}
		
		//---绘制实时曲线和实时数据
		if (Startdispaly[chNo])
		{
				// Plot values are amps, volts, degrees and mAh, so 2500 mA plots as 2.5.
				disdata[0]=Current[chNo]*1.0 / 1000;
				disdata[1]= Voltage[chNo]*1.0/ 1000;
				disdata[2]=Batt_Tem[chNo] / 10;
				disdata[3]=Caps[chNo];
		 if(work_time[chNo] >= 1)
		 {
		    
			 
		   if(chNo==0)
		   {		
				  // If the time falls back, the previous last time is added to advTime so the x
				  // axis keeps rising. With lastTime 600 and a reading that gives 5, advTime grows
				  // by 600 and the point plots at 605.
				  if (lastTime[chNo] > work_time[chNo]-1)	//work_time收到的不是连续的 有缺失
					advTime[chNo] += lastTime[chNo];
				  disTime[chNo] = work_time[chNo]-1 + advTime[chNo]; 
				  lastTime[chNo] = work_time[chNo]-1;
			
				// TimeSpan prints hh:mm:ss, so 3661 seconds shows as 01:01:01.
				chgForm.label_1DispalyTime.Text="Time:" + TimeSpan.FromSeconds((work_time[0]-1)).ToString();//显示运行时间
				chgForm.label_1DisplayCurrent.Text="Current:"+(Current[0]*1.0/1000).ToString("0.0")+" A";      //显示电流
				chgForm.label_1DispalyVoltage.Text="Voltage:"+(Voltage[0]*1.0/1000).ToString("0.00")+ "V"; //显示电压
				chgForm.label_1DisplayCapacity.Text="Capacity:"+Caps[0].ToString()+" mAh";  //记录总的充电容量
				chgForm.label_1DisplayTemperature.Text="Temperature:"+(Batt_Tem[0]/10).ToString()+" ℃";//显示电池温度
			 		
                chgForm.SetPointList(chNo, disTime[chNo], disdata);
				chgForm.DrawLine(chNo);
				
		   }
		   else  if(chNo==1)
		   {
				 if (lastTime[chNo] > work_time[chNo]-1)	//work_time收到的不是连续的 有缺失
					advTime[chNo] += lastTime[chNo];
				 disTime[chNo] = work_time[chNo]-1 + advTime[chNo]; 
				 lastTime[chNo] = work_time[chNo]-1;
				
				chgForm.label_2DispalyTime.Text="Time:" + TimeSpan.FromSeconds((work_time[1]-1)).ToString();//显示运行时间
				chgForm.label_2DisplayCurrent.Text="Current:"+(Current[1]*1.0/1000).ToString("0.0")+" A";      //显示电流
				chgForm.label_2DispalyVoltage.Text="Voltage:"+(Voltage[1]*1.0/1000).ToString("0.00")+ "V"; //显示电压
				chgForm.label_2DisplayCapacity.Text="Capacity:"+Caps[1].ToString()+" mAh";  //记录总的充电容量
				chgForm.label_2DisplayTemperature.Text="Temperature:"+(Batt_Tem[1]/10).ToString()+" ℃";//显示电池温度
				
			    chgForm.SetPointList(chNo, disTime[chNo], disdata);
				chgForm.DrawLine(chNo);
		   }
			
			}
			
	}
	int  k;
	// Cells are read only when cellEn is below 4, with cell k in bytes 18 + 2k and 19 + 2k, and
	// readings under 2500 are stored as 0. Otherwise all seven are zeroed.
	if(cellEn<4)
	 {
		if(Machine_info.core_type=="100123")
		{
	 	for(k=0;k<7;k++)
	 	{
	 		ChargeData.vCell[chNo, k] = inPacket[2*k + 18] * 256 + inPacket[2*k + 19];
	 		if(ChargeData.vCell[chNo, k]<2500)ChargeData.vCell[chNo, k]=0;	 
	     }
		}
		else
		{
	 	for(k=0;k<6;k++)
	 	{
	 		ChargeData.vCell[chNo, k] = inPacket[2*k + 18] * 256 + inPacket[2*k + 19];
	 		if(ChargeData.vCell[chNo, k]<2500)ChargeData.vCell[chNo, k]=0;	 
	     }
		}
	 }
	 else for(k=0;k<7;k++)ChargeData.vCell[chNo, k]=0;
	  
	// Same display rule as in Get_Charge_Data: above 2500 in volts, otherwise 0.00 V in grey.
	if(chNo==0)
    {
		if(ChargeData.vCell[0,0] > 2500)
			{
				chgForm.label_1Cell1.Text = (ChargeData.vCell[0 , 0]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell1.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
	    	{
		    	chgForm.label_1Cell1.Text = "0.00 V" ;
				chgForm.label_1Cell1.ForeColor=Color.FromArgb(0x66,0X66,0X66);
	    	}
			   
		    if(ChargeData.vCell[0 , 1] > 2500)
		    {
				chgForm.label_1Cell2.Text = (ChargeData.vCell[0 , 1]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell2.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
		    {
		    	chgForm.label_1Cell2.Text = "0.00 V" ;
				chgForm.label_1Cell2.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    }
			   
		    if(ChargeData.vCell[0 , 2] > 2500)
		    {
				chgForm.label_1Cell3.Text = (ChargeData.vCell[0 , 2]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell3.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
		    {
		    		chgForm.label_1Cell3.Text = "0.00 V";
					chgForm.label_1Cell3.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    }
			   
		    if(ChargeData.vCell[0 , 3] > 2500)
		    {
				chgForm.label_1Cell4.Text = (ChargeData.vCell[0 , 3]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell4.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
		    {
				chgForm.label_1Cell4.Text = "0.00 V";
				chgForm.label_1Cell4.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    }
			   
			if(ChargeData.vCell[0 , 4] > 2500)
		    {
				chgForm.label_1Cell5.Text = (ChargeData.vCell[0 , 4]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell5.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
	    	{
		    	chgForm.label_1Cell5.Text = "0.00 V" ;
				chgForm.label_1Cell5.ForeColor=Color.FromArgb(0x66,0X66,0X66);
	    	}
			   
		    if(ChargeData.vCell[0 , 5] > 2500)
		    {
				chgForm.label_1Cell6.Text = (ChargeData.vCell[0 , 5]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell6.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
		    {
		    	chgForm.label_1Cell6.Text = "0.00 V" ;
				chgForm.label_1Cell6.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    }
			
		   if(ChargeData.vCell[0 , 6] > 2500)
		    {
				chgForm.label_1Cell7.Text = (ChargeData.vCell[0 , 6]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_1Cell7.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
	    	{
				chgForm.label_1Cell7.Text = "0.00 V";
				chgForm.label_1Cell7.ForeColor=Color.FromArgb(0x66,0X66,0X66);
	    	}
		}
			
	if(chNo==1)
    {
       if(ChargeData.vCell[1,0] > 2500)
		    {
				chgForm.label_2Cell1.Text = (ChargeData.vCell[1 , 0]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_2Cell1.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
		    {
		    	chgForm.label_2Cell1.Text = "0.00 V" ;
				chgForm.label_2Cell1.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    }
			   
		   if(ChargeData.vCell[1 , 1] > 2500)
		    {
				chgForm.label_2Cell2.Text = (ChargeData.vCell[1 , 1]*1.0 / 1000).ToString("0.00") +"V";
				chgForm.label_2Cell2.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
		    {
		    	chgForm.label_2Cell2.Text = "0.00 V" ;
				chgForm.label_2Cell2.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    }
			   
		    if(ChargeData.vCell[1 , 2] > 2500)
		    {
				chgForm.label_2Cell3.Text = (ChargeData.vCell[1 , 2]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_2Cell3.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
		    {	
		    	chgForm.label_2Cell3.Text = "0.00 V" ;
				chgForm.label_2Cell3.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    }
			   
		    if(ChargeData.vCell[1 , 3] > 2500)
		    {
				chgForm.label_2Cell4.Text = (ChargeData.vCell[1 , 3]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_2Cell4.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
		    {
		    	chgForm.label_2Cell4.Text = "0.00 V" ;
				chgForm.label_2Cell4.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    }
			   
		   if(ChargeData.vCell[1 , 4] > 2500)
		    {
				chgForm.label_2Cell5.Text = (ChargeData.vCell[1 , 4]*1.0 / 1000).ToString("0.00") +" V";
				chgForm.label_2Cell5.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
		    {
		    	chgForm.label_2Cell5.Text = "0.00 V" ;
				chgForm.label_2Cell5.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    }
			   
		    if(ChargeData.vCell[1 , 5] > 2500)
		    {
				chgForm.label_2Cell6.Text = (ChargeData.vCell[1 , 5]*1.0 / 1000).ToString("0.00") +"V";
				chgForm.label_2Cell6.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
		    {
		    	chgForm.label_2Cell6.Text = "0.00 V" ;
				chgForm.label_2Cell6.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    }
			
			if(ChargeData.vCell[1 , 6] > 2500)
		    {
				chgForm.label_2Cell7.Text = (ChargeData.vCell[1 , 6]*1.0 / 1000).ToString("0.00") +"V";
				chgForm.label_2Cell7.ForeColor=Color.FromArgb(0x1A,0X2D,0X55);
		    }
			else
		    {
				chgForm.label_2Cell7.Text = "0.00 V";
				chgForm.label_2Cell7.ForeColor=Color.FromArgb(0x66,0X66,0X66);
		    }


		}
	

}

		
		#region Mouse_Move_Exit

		/// <summary>
		/// Captures the start of a drag for MainWindow_MouseMove.
		/// </summary>
		private void MainWindow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.formPoint = this.Location ;
			this.mousePoint = Control.MousePosition ;	
		}

		/// <summary>
		/// Moves the form by the cursor's travel since mouse-down. Pressed at (500, 300) with the
		/// form at (100, 100), a cursor at (520, 290) puts the form at (120, 90).
		/// </summary>
		private void MainWindow_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				//每次都计算鼠标相对父窗体位置的差值
				 Point p = Control.MousePosition;
				 this.Location = new Point( 
				 this.formPoint.X + p.X - mousePoint.X, 
				 this.formPoint.Y + p.Y - mousePoint.Y);
			}	
		}
		#endregion
		
		#region Mouse_Click_ShowWindows
		/// <summary>
		/// Shows the charge page unless either slot is charging or an update runs, and a click on
		/// the page already shown does nothing. The chosen label gets its _02 image and a sunken
		/// border; the others get _01 and no border.
		/// </summary>
		private void label_ChargeMain_MouseDown(object sender, MouseEventArgs e)          //充电参数设置
		{
		  if(!ChargeData.bcharge[0] && !ChargeData.bcharge[1] && !ChargeData.updating)
		  { 
			if( !this.ChargeMainChecked)
		   {
				this.ChargeMainChecked = true;
				this.SystemMainChecked = false;
				this.ProgramMainChecked = false;
				this.HelpMainChecked = false;
				this.label_ChargeMain.Image = global::ChargeMaster3.ResourceImage.ChargeMain_02;
				this.label_SystemMain.Image = global::ChargeMaster3.ResourceImage.SystemMain_01;
				this.label_ProgramMain.Image =global::ChargeMaster3.ResourceImage.ProgramMain_01;
				this.label_HelpMain.Image =global::ChargeMaster3.ResourceImage.HelpMain_01;
				label_ChargeMain.BorderStyle=BorderStyle.Fixed3D;
				label_SystemMain.BorderStyle=BorderStyle.None;
				label_ProgramMain.BorderStyle=BorderStyle.None;
				label_HelpMain.BorderStyle=BorderStyle.None;
				
				panel_Main.Controls.Clear();
				chgForm.TopLevel = false;
				this.panel_Main.Controls.Add(chgForm);
				chgForm.Show();
		
			}
			}
		}

		/// <summary>
		/// Same switch for the system page, under the same conditions.
		/// </summary>
		private void label_SystemMain_MouseDown(object sender, MouseEventArgs e)                //系统参数设置
		{
		   if(!ChargeData.bcharge[0] && !ChargeData.bcharge[1] && !ChargeData.updating)
		   { 
		      if(!this.SystemMainChecked)
		       {	
				this.ChargeMainChecked = false;
				this.SystemMainChecked= true;
				this.ProgramMainChecked = false;
				this.HelpMainChecked = false;
				this.label_ChargeMain.Image = global::ChargeMaster3.ResourceImage.ChargeMain_01;
				this.label_SystemMain.Image = global::ChargeMaster3.ResourceImage.SystemMain_02;
				this.label_ProgramMain.Image =global::ChargeMaster3.ResourceImage.ProgramMain_01;
				this.label_HelpMain.Image =global::ChargeMaster3.ResourceImage.HelpMain_01;    	
				label_ChargeMain.BorderStyle=BorderStyle.None;
				label_SystemMain.BorderStyle=BorderStyle.Fixed3D;
				label_ProgramMain.BorderStyle=BorderStyle.None;
				label_HelpMain.BorderStyle=BorderStyle.None;
			
				panel_Main.Controls.Clear();
			
				sysForm.TopLevel = false;
				this.panel_Main.Controls.Add(sysForm);
				sysForm.Show();
		   }
		  }
		}

		/// <summary>
		/// Same switch for the program page.
		/// </summary>
		private void label_ProgramMain_MouseDown(object sender, MouseEventArgs e)          //程序选择
		{
		    if(!ChargeData.bcharge[0] && !ChargeData.bcharge[1] && !ChargeData.updating)
			{ 
			   if(!this.ProgramMainChecked)                                             //程序功能同一显示方式
				{
					this.ChargeMainChecked = false;
					this.SystemMainChecked= false;
					this.ProgramMainChecked = true;
					this.HelpMainChecked = false;
					this.label_ChargeMain.Image = global::ChargeMaster3.ResourceImage.ChargeMain_01;
					this.label_SystemMain.Image = global::ChargeMaster3.ResourceImage.SystemMain_01;
					this.label_ProgramMain.Image =global::ChargeMaster3.ResourceImage.ProgramMain_02;
					this.label_HelpMain.Image =global::ChargeMaster3.ResourceImage.HelpMain_01;   	
		    	label_ChargeMain.BorderStyle=BorderStyle.None;
					label_SystemMain.BorderStyle=BorderStyle.None;
					label_ProgramMain.BorderStyle=BorderStyle.Fixed3D;
					label_HelpMain.BorderStyle=BorderStyle.None;
			
					panel_Main.Controls.Clear();
			
					proForm.TopLevel = false;
					this.panel_Main.Controls.Add(proForm);
					proForm.Show();
				}
			}
		}
		
		/// <summary>
		/// Same switch for the help page.
		/// </summary>
		private void label_HelpMain_MouseDown(object sender, MouseEventArgs e)         //帮助信息
		{
		        if(!ChargeData.bcharge[0] && !ChargeData.bcharge[1] && !ChargeData.updating)
				{ 
			              if(!this.HelpMainChecked)
				           {
					            this.ChargeMainChecked = false;
					            this.SystemMainChecked= false;
					            this.ProgramMainChecked = false;
					            this.HelpMainChecked = true;
					            this.label_ChargeMain.Image = global::ChargeMaster3.ResourceImage.ChargeMain_01;
					            this.label_SystemMain.Image = global::ChargeMaster3.ResourceImage.SystemMain_01;
					            this.label_ProgramMain.Image =global::ChargeMaster3.ResourceImage.ProgramMain_01;
					            this.label_HelpMain.Image =global::ChargeMaster3.ResourceImage.HelpMain_02;   	
		    	          label_ChargeMain.BorderStyle=BorderStyle.None;
					            label_SystemMain.BorderStyle=BorderStyle.None;
					            label_ProgramMain.BorderStyle=BorderStyle.None;
					            label_HelpMain.BorderStyle=BorderStyle.Fixed3D;
			
					            panel_Main.Controls.Clear();
			
					            helpForm.TopLevel = false;
					            this.panel_Main.Controls.Add(helpForm);
					            helpForm.Show();
				           }
				 }
		}
		
	
		
		/// <summary>
		/// Hover swaps images only on labels whose page is not on show, so the shown page keeps its
		/// highlighted image.
		/// </summary>
		private void label_ChargeMain_MouseEnter(object sender, EventArgs e)                       //动画效果
		{   if(!ChargeMainChecked)
			this.label_ChargeMain.Image = global::ChargeMaster3.ResourceImage.ChargeMain_02;
		}
		
		private void label_ChargeMain_MouseLeave(object sender, EventArgs e)
		{if(!ChargeMainChecked)
			this.label_ChargeMain.Image = global::ChargeMaster3.ResourceImage.ChargeMain_01;
		}
		
		private void label_SystemMain_MouseEnter(object sender, EventArgs e)
		{
			if(!SystemMainChecked)
		    this.label_SystemMain.Image = global::ChargeMaster3.ResourceImage.SystemMain_02;
		}
		
		private void label_SystemMain_MouseLeave(object sender, EventArgs e)
		{
			if(!SystemMainChecked)
			this.label_SystemMain.Image = global::ChargeMaster3.ResourceImage.SystemMain_01;
		}
		
		private void label_ProgramMain_MouseEnter(object sender, EventArgs e)
		{
			if(!ProgramMainChecked)
			this.label_ProgramMain.Image = global::ChargeMaster3.ResourceImage.ProgramMain_02;
		}
		
		private void label_ProgramMain_MouseLeave(object sender, EventArgs e)
		{
			if(!ProgramMainChecked)
			this.label_ProgramMain.Image = global::ChargeMaster3.ResourceImage.ProgramMain_01;
		}
		
		private void label_HelpMain_MouseEnter(object sender, EventArgs e)
		{
			if(!HelpMainChecked)
			this.label_HelpMain.Image = global::ChargeMaster3.ResourceImage.HelpMain_02;
		}
		
		private void label_HelpMain_MouseLeave(object sender, EventArgs e)
		{
			if(!HelpMainChecked)
			this.label_HelpMain.Image = global::ChargeMaster3.ResourceImage.HelpMain_01;
		}
		
		private void label_Logo_MouseEnter(object sender, EventArgs e)
		{
			label_Logo.Image = global::ChargeMaster3.ResourceImage.SolraVan2;
		}

		private void label_Logo_MouseLeave(object sender, EventArgs e)
		{
			label_Logo.Image = global::ChargeMaster3.ResourceImage.SolraVan;
		}

		/// <summary>
		/// Sinks the logo, then opens the web address in the program registered for http, if there
		/// is one.
		/// </summary>
		private void label_Logo_MouseDown(object sender, MouseEventArgs e)
		{
			label_Logo.BorderStyle=BorderStyle.Fixed3D;
					
			//获取注册表中的浏览器的安装路径
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command");
			// The registry command is the browser's path, quoted or up to the first space, then its
			// arguments, where %1 stands for the address. Without a registered browser nothing opens.
			string s = key == null ? null : key.GetValue("") as string;
			if(string.IsNullOrEmpty(s)) return;
			// For a quoted command, end is one past the closing quote; for an unquoted one, it is
			// the first space. If the closing quote is missing, IndexOf gives -1 and end becomes
			// 0, so the whole text is used as the program.
			int end = s.StartsWith("\"") ? s.IndexOf('"', 1) + 1 : s.IndexOf(' ');
			if(end <= 0) end = s.Length;
			//启动浏览器打开指定网址
			Process.Start(s.Substring(0, end).Trim('"'), s.Substring(end).Trim().Replace("%1", "https://www.charger-vendor.example/"));
		}
		
		private void label_FormMini_Click(object sender, EventArgs e)
		{
			this.WindowState=FormWindowState.Minimized;
		}

		private void label_FormClose_Click(object sender, EventArgs e)
		{
			
			this.Close();
		}
		
		/// <summary>
		/// Window and tab labels sink on press, and their MouseUp or MouseLeave handlers raise them
		/// again.
		/// </summary>
		private void label_FormMini_MouseDown(object sender, MouseEventArgs e)
		{
			label_FormMini.BorderStyle=BorderStyle.Fixed3D;
		}

		private void label_FormMini_MouseUp(object sender, MouseEventArgs e)
		{
		
		}
		
		private void label_FormClose_MouseDown(object sender, MouseEventArgs e)
		{
				label_FormClose.BorderStyle=BorderStyle.Fixed3D;
		}
		
		private void label_ChargeMain_MouseUp(object sender, MouseEventArgs e)
		{
			label_ChargeMain.BorderStyle=BorderStyle.None;
		}
		
		private void label_SystemMain_MouseUp(object sender, MouseEventArgs e)
		{
			label_SystemMain.BorderStyle=BorderStyle.None;
		}

		private void label_ProgramMain_MouseUp(object sender, MouseEventArgs e)
		{
			label_ProgramMain.BorderStyle=BorderStyle.None;
		}
		
		private void label_HelpMain_MouseUp(object sender, MouseEventArgs e)
		{
			label_HelpMain.BorderStyle=BorderStyle.None;
		}

		private void label_Logo_MouseUp(object sender, MouseEventArgs e)
		{
			label_Logo.BorderStyle=BorderStyle.None;
		}
		
		private void label_FormMini_MouseEnter(object sender, EventArgs e)
		{
			label_FormMini.BorderStyle=BorderStyle.Fixed3D;
		}

		private void label_FormMini_MouseLeave(object sender, EventArgs e)
		{
			label_FormMini.BorderStyle=BorderStyle.None;
		}
		
		private void label_FormClose_MouseEnter(object sender, EventArgs e)
		{
			label_FormClose.BorderStyle=BorderStyle.Fixed3D;
		}

		private void label_FormClose_MouseLeave(object sender, EventArgs e)
		{
				label_FormClose.BorderStyle=BorderStyle.None;
		}
		#endregion
	}
}
