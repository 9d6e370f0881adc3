/*
 * Builds the single window of a hardware utility that calls a native SDK library through P/Invoke,
 * with CONTROL (GPIO, SMBus, LCD backlight), MONITOR (watchdog, voltages, fan/temperature,
 * CPU/memory, disk space, S.M.A.R.T.) and INFORMATION pages. The constructor picks hardware mode
 * or a demo mode, keyed on a marker file in the working directory; in demo mode the native calls
 * are skipped and random or fixed sample values are shown instead. Construction order matters:
 * CheckBoardFunction fills the support flags, InitMainPanel builds every page and control, and
 * only then do SetAllPanelInfo and SetGpioInfo read both. After that the form is event-driven: tab
 * clicks switch PageList pages, a 1.5 s timer polls the selected monitor page, a 0.5 s timer
 * animates the watchdog countdown, and visibility changes refresh the disk lists. Native results
 * come back as int codes compared with FD_S_OK, or through out and ref structs whose fixed-size
 * arrays must exist before the call.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Reflection;

namespace FD_Util
{
    /// <summary>
    /// Description of Form1.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Every DllImport below binds to this library name, so all native entry points must be
        /// exported by the same module.
        /// </summary>
        const string strDllName = "FliteDeck.dll";
	
	/// <summary>
	/// Success code; the int results used in this form are tested against this value or against one
	/// of the specific error codes below.
	/// </summary>
	public const int FD_S_OK = 0;
	public const int FD_E_FAIL = -1000;
	
	/// <summary>
	/// The constructor tells FD_E_ALREADY_INITIALIZED and FD_E_BOARD_NOT_SUPPORT apart, and
	/// ShowVoltage and ShowFanTemperature tell FD_E_FUNC_NOT_SUPPORT apart; every other non-zero
	/// code falls into their generic branch.
	/// </summary>
	public const int FD_E_BOARD_NOT_SUPPORT = -1001;
	public const int FD_E_ALREADY_INITIALIZED = -1002;
	public const int FD_E_INVALID_ARG = -1003;
	public const int FD_E_OUT_OF_MEMORY = -1004;
	public const int FD_E_FUNC_NOT_SUPPORT = -1005;
	public const int FD_E_HARDWARE_ERROR = -1006;

        enum ViaBoardId
        {
            BDID_LT = 0,
            BDID_NAS7800 = 1,
            BDID_N700 = 2,
            BDID_SN = 3,
            BDID_P700 = 4,
            BDID_NAB7500 = 5,
            BDID_VIPRO = 6,
            BDID_VB7701 = 7,
            BDID_NSD7200 = 8,
            BDID_P710 = 9,
            BDID_VB7007 = 10,
            BDID_VB7002 = 11,
            BDID_M700 = 12,
        }

        /// <summary>
        /// Indices into HwControlPages, in the order of the "GPIO", "SMBUS", "LCD" titles that
        /// InitHwControlPanel creates; lblSubmit_Click and TabHwControl_Click compare the selected
        /// page against them.
        /// </summary>
        const int eHwIndexGpio = 0;
        const int eHwIndexSmbus = 1;
        const int eHwIndexLcd = 2;

        /// <summary>
        /// Indices into MonitorPages in the tab order InitMonitorPanel builds. The CPU/memory page
        /// sits at index 3 without a named constant, and DoMonitor uses that literal directly.
        /// </summary>
        const int eMoniIndexWdt = 0;
        const int eMoniIndexVolt = 1;
        const int eMoniIndexFanTemp = 2;

        /// <summary>
        /// Upper bound enforced by doWdtFunc; it is also the largest value that fits the byte
        /// timeout later passed to FDWdt_SetTimer.
        /// </summary>
        const int WdtMaxSec = 255;
        /// <summary>
        /// Pixel width of lblBar when the remaining time equals the full timeout; WdtShowProgress
        /// scales it down in proportion to the seconds left.
        /// </summary>
        const int WdtBarWidth = 478;

        /// <summary>
        /// Writes the board name into the caller's StringBuilder, which the constructor sizes at
        /// 1024 characters. The constructor calls it only outside demo mode, and Form1_FormClosed
        /// pairs it with FD_UnInitialize.
        /// </summary>
        [DllImport(strDllName)]
        static extern int FD_Initialize(StringBuilder strBoardName);

        [DllImport(strDllName)]
        static extern bool FD_UnInitialize();

        /// <summary>
        /// The FDSdk_Support* queries return plain bools; CheckBoardFunction reads each one once
        /// and the results enable or disable whole pages.
        /// </summary>
        [DllImport(strDllName)]
        static extern bool FDSdk_SupportGpio();

        [DllImport(strDllName)]
        static extern bool FDSdk_SupportSmbus();

        [DllImport(strDllName)]
        static extern bool FDSdk_SupportLcdBlt();

        [DllImport(strDllName)]
        static extern bool FDSdk_SupportWdt();

        /// <summary>
        /// Both GPIO calls take a pin id that SetGpioInfo copied from the lists FDGpio_GetInfo
        /// returned, not the button's position in the on-screen grid.
        /// </summary>
        [DllImport(strDllName)]
        static extern int FDGpio_Read(byte byPinId, out byte pbyValue);

        [DllImport(strDllName)]
        static extern int FDGpio_Write(byte byPinID, byte byValue);

        /// <summary>
        /// Passed by ref so the native side fills the struct in place; its two 32-byte arrays have
        /// to be allocated first, which TFDGpioInfo(int) does.
        /// </summary>
        [DllImport(strDllName)]
        static extern int FDGpio_GetInfo(ref TFDGpioInfo ptGpioInfo);

        [DllImport(strDllName)]
        static extern int FDGpio_ConfigIO([Out][In]TFDDevIoParam[] ptGpioConfig, int nNum);

        [DllImport(strDllName)]
        static extern int FDSpiReg_Read(byte byAddr, out byte pbyValue);

        [DllImport(strDllName)]
        static extern int FDSpiReg_Write(byte byAddr, byte byValue);

        [DllImport(strDllName)]
        static extern int FDSpiFlash_GetID(out byte pbyValue);

        [DllImport(strDllName)]
        static extern int FDSpiFlash_Read();

        [DllImport(strDllName)]
        static extern int FDSpiFlash_Write();

        /// <summary>
        /// byAddr carries the slave address and byPort the register offset; DoSmbusFunc parses both
        /// from hex text boxes.
        /// </summary>
        [DllImport(strDllName)]
        static extern int FDSmbus_ReadByte(byte byAddr, byte byPort, out byte pbyValue);

        [DllImport(strDllName)]
        static extern int FDSmbus_WriteByte(byte byAddr, byte byPort, byte byValue);

        [DllImport(strDllName)]
        static extern int FDI2C_Read(byte byAddr, byte byValue);

        [DllImport(strDllName)]
        static extern int FDI2C_Write(byte byAddr, byte byValue);

        [DllImport(strDllName)]
        static extern int FDExtSmi_RegisterEvent(IntPtr hwnd, int dwMsgID);

        [DllImport(strDllName)]
        static extern int FDExtSmi_Start();

        [DllImport(strDllName)]
        static extern int FDExtSmi_Stop();

        /// <summary>
        /// WdtStart_Click calls FDWdt_SetTimer before FDWdt_Start, WdtRefresh_Click uses
        /// FDWdt_Refresh, and CalculateWdtRemainderSec polls FDWdt_GetTimer for the seconds left.
        /// </summary>
        [DllImport(strDllName)]
        static extern int FDWdt_Start();

        [DllImport(strDllName)]
        static extern int FDWdt_Stop();

        [DllImport(strDllName)]
        static extern int FDWdt_Refresh();

        [DllImport(strDllName)]
        static extern int FDWdt_SetTimer(byte byTimeOut);

        [DllImport(strDllName)]
        static extern int FDWdt_GetTimer(out int wTimer);

        /// <summary>
        /// The backlight switch is read and written as 0 or 1; brightness is a byte that the form
        /// maps to and from its own 0..MaxBltBrightness scale.
        /// </summary>
        [DllImport(strDllName)]
        static extern int FDLcdBlt_GetSwitch(out byte pbyValue);

        [DllImport(strDllName)]
        static extern int FDLcdBlt_SetSwitch(byte byValue);

        [DllImport(strDllName)]
        static extern int FDLcdBlt_GetBrightness(out byte pbyValue);

        [DllImport(strDllName)]
        static extern int FDLcdBlt_SetBrightness(byte byValue);

        /// <summary>
        /// Both calls fill ref structs; TFDCpuInfo must come from TFDCpuInfo(int) so its fixed-size
        /// name and package arrays exist for marshaling.
        /// </summary>
        [DllImport(strDllName)]
        static extern int FDCpu_GetInfo(ref TFDCpuInfo ptCpuInfo);

        [DllImport(strDllName)]
        static extern int FDMem_GetInfo(ref TFDMemInfo ptMemInfo);


        /// <summary>
        /// SetHddInfo asks for the count first and then passes an array of exactly that length; the
        /// In and Out marks copy the filled structs back into the managed array.
        /// </summary>
        [DllImport(strDllName)]
        static extern int FDHddInfo_GetCount(out int nCount);

        [DllImport(strDllName)]
        static extern int FDHddInfo_GetInfo([Out][In]TFDHddInfo[] pInfo, int dwCount);

        [DllImport(strDllName)]
        static extern bool FDSdk_SupportHardwareMonitor();

        /// <summary>
        /// Each hardware-monitor getter returns an FD_ code and writes its reading through the out
        /// parameter; SetFanTempInfo and SetVoltageInfo pass both on so the Show* helpers can
        /// choose the text from the code.
        /// </summary>
        [DllImport(strDllName)]
        static extern int FDHwmCpu_GetFanSpeed(out uint FanSpeed);

        [DllImport(strDllName)]
        static extern int FDHwmCpu_GetTemperature(out double Temperature);

        [DllImport(strDllName)]
        static extern int FDHwmSystem_GetFanSpeed(out uint FanSpeed);

        [DllImport(strDllName)]
        static extern int FDHwmSystem_GetTemperature(out double Temperature);

        /// <summary>
        /// VoltageType is a one-bit mask; SetVoltageInfo passes 1 &lt;&lt; j with j taken from
        /// voltageOrder.
        /// </summary>
        [DllImport(strDllName)]
        static extern int FDHwmVoltage_Get(uint VoltageType, out double Voltage);


        [DllImport(strDllName)]
        static extern int FDAutoPower_SetDateTime(byte Day, byte Hour, byte Minute, byte Second);

        [DllImport(strDllName)]
        static extern int FDAutoPower_Disable();


        /// <summary>
        /// The FDHdd_* calls work through a UInt32 handle: FDHdd_Initialize opens one per disk
        /// index, the form treats a handle of 0 as failure, and each Initialize is followed by
        /// FDHdd_Uninitialize in SetSmartItem and SetSmartInfo.
        /// </summary>
        [DllImport(strDllName)]
        private static extern int FDHdd_GetDiskCount(out UInt32 hddCount);

        [DllImport(strDllName)]
        private static extern int FDHdd_Initialize(UInt32 dwDiskId, out UInt32 phHdd);

        [DllImport(strDllName)]
        private static extern int FDHdd_Uninitialize(out UInt32 phHdd);

        [DllImport(strDllName)]
        private static extern int FDHdd_GetDiskInfo(UInt32 hHdd, ref TFDDiskInfo pstDiskInfo);

        [DllImport(strDllName)]
        private static extern int FDHdd_GetSmartAttrCount(UInt32 hHdd, out int pdwCount);

        /// <summary>
        /// Writes raw attribute records into an unmanaged buffer that the caller allocates and
        /// frees; SetSmartItem converts them one record at a time with Marshal.PtrToStructure.
        /// </summary>
        [DllImport(strDllName)]
        private static extern int FDHdd_GetSmartInfo(UInt32 hHdd, [Out][In]IntPtr pstSmartInfo, int dwCount);

        private void Test()
        {
            int nDiskCount = 5;
            int nAttrCount = 13;
            TFDSmartInfo[] arySmartInfo = new TFDSmartInfo[nDiskCount];
            int size = Marshal.SizeOf(new TFDSmartInfo());
            size = Marshal.SizeOf(typeof(TFDSmartInfo));
            int arySize = size * arySmartInfo.Length;
            IntPtr pBuff = Marshal.AllocCoTaskMem(arySize);
            for (int i = 0; i < arySmartInfo.Length; i++)
            {
                long addr = (long)pBuff + i * nAttrCount;
                arySmartInfo[i] = (TFDSmartInfo)Marshal.PtrToStructure((IntPtr)addr, typeof(TFDSmartInfo));
            }
        }
		
        /// <summary>
        /// Read only by InitInfoPanel, which picks the OS text shown on the INFORMATION page from
        /// it.
        /// </summary>
        bool mOsIsWin32 = (Environment.OSVersion.Platform == PlatformID.Win32NT);

        /// <summary>
        /// Brushes and fonts shared by several Paint handlers and panels; Form1_FormClosed disposes
        /// BlueTextBrush, lightFaceBrush, PanelFont and BigFont.
        /// </summary>
        private Brush BlueTextBrush = new SolidBrush( Color.FromArgb(0, 102, 255 ) );
        private Brush lightFaceBrush = new SolidBrush( FD_Color.FaceGrayColor );
        private Font PanelFont = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Bold, GraphicsUnit.Point);
        private Font listFont = new Font("Tahoma", 10.0F, FontStyle.Regular, GraphicsUnit.Point);
        private Font BigFont = new Font("Microsoft Sans Serif", 14.0F, FontStyle.Regular, GraphicsUnit.Point);

        /// <summary>
        /// True when the driver opened or demo mode forced success; Form1_Load closes the form when
        /// it is false, and Form1_FormClosed calls FD_UnInitialize only when it is true outside
        /// demo mode.
        /// </summary>
        private bool bInitFdDrv;
        /// <summary>
        /// The constructor overwrites this with whether the marker file exists before anything
        /// reads it; when true, the native calls are replaced with sample data.
        /// </summary>
        private bool bOnDevelop = true;
        /// <summary>
        /// Cached backlight state: SetLcdStatus loads it from the hardware through SetLcdPower, and
        /// lcdPower_Click toggles it before writing it back.
        /// </summary>
        private bool LcdPower = true;

        /// <summary>
        /// Set once by CheckBoardFunction (all true in demo mode); SetAllPanelInfo uses them to
        /// enable pages, and SetGpioInfo and DoMonitor skip work when the matching flag is false.
        /// </summary>
        private bool bSupportGpio;
        private bool bSupportSmbus;
        private bool bSupportLcd;
        private bool bSupportWdt;
        private bool bSupportHwm;

        /// <summary>
        /// MainPages holds the three top-level pages; HwControlPages holds the three control
        /// sub-pages that live inside MainPages[0].
        /// </summary>
        private PageList MainPages;
        private PageList HwControlPages;

        private System.ComponentModel.IContainer components = null;
        private Label lblSubmit;
        private Label lblUp;
        private Label lblDown;
        private Label lblBoard;

        /// <summary>
        /// Builds the designer controls, then either opens the driver or enters demo mode. On
        /// success it builds all pages and loads their state; on failure it only shows a message
        /// and leaves the pages unbuilt, and Form1_Load then closes the form.
        /// </summary>
        public Form1()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();

            // Relative path, so the marker is looked up in the process's current working
            // directory; its presence alone switches demo mode on.
            FileInfo developFile = new FileInfo("viadevelop.xyz");
            bOnDevelop = developFile.Exists;
            StringBuilder strBoardName = new StringBuilder(1024);

            // In demo mode FD_Initialize is never called and nRet is forced to FD_S_OK, so the
            // success branch below runs without hardware.
            int nRet = (bOnDevelop) ? FD_S_OK : FD_Initialize(strBoardName);
            bInitFdDrv = (nRet == FD_S_OK);
            if (nRet == FD_S_OK)
            {
                if (bOnDevelop)
                    strBoardName.Append("EPIA demo");

                // Order matters here: InitMainPanel creates HwControlPages, MonitorPages,
                // lblSubmit and the LCD segment images, which SetAllPanelInfo and SetGpioInfo then
                // use, and CheckBoardFunction has to run before them because both read the support
                // flags.
                CheckBoardFunction();
                InitMainPanel();

                lblBoard.Text = strBoardName.ToString();
                SetAllPanelInfo();

                // The GPIO buttons are created only at this point because their number comes from
                // FDGpio_GetInfo (or the demo values).
                SetGpioInfo();
            }
            else
            {
                string strMsg;
                // Maps the two init errors with a specific meaning to messages; any other non-zero
                // code gets the generic driver message.
                if (nRet == FD_E_ALREADY_INITIALIZED)
                    strMsg = "FliteDeck SDK is already initialized, it cannot be opened twice.";
                else if (nRet == FD_E_BOARD_NOT_SUPPORT)
                    strMsg = "Not support the board.";
                else
                    strMsg = "Open driver error.";
                MessageBox.Show(strMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            
            }
        }

        /// <summary>
        /// Disposes the designer container when managed resources are being released, then lets the
        /// base Form dispose the controls it owns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates only the up/down arrows and the board-name label; every page and the controls on
        /// them are built in code by InitMainPanel. Click and DoubleClick both go to the same
        /// handlers, so a rapid second click still counts as a step.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblUp = new Label();
            this.lblDown = new Label();
            this.lblBoard = new Label();
            this.SuspendLayout();
            // 
            // lblUp
            // 
            this.lblUp.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblUp.Image = Properties.Resources.up_n;
            this.lblUp.Location = new Point(8, 155);
            this.lblUp.Name = "lblUp";
            this.lblUp.Size = new Size(133, 43);
            this.lblUp.TabIndex = 18;
            this.lblUp.TextAlign = ContentAlignment.MiddleCenter;
            this.lblUp.DoubleClick += new EventHandler(this.lblUp_Click);
            this.lblUp.Click += new EventHandler(this.lblUp_Click);
            this.lblUp.MouseDown += new MouseEventHandler(this.lblUp_MouseDown);
            this.lblUp.MouseUp += new MouseEventHandler(this.lblUp_MouseUp);
            // 
            // lblDown
            // 
            this.lblDown.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblDown.Image = Properties.Resources.down_n;
            this.lblDown.Location = new Point(8, 483);
            this.lblDown.Name = "lblDown";
            this.lblDown.Size = new Size(133, 43);
            this.lblDown.TabIndex = 19;
            this.lblDown.TextAlign = ContentAlignment.MiddleCenter;
            this.lblDown.DoubleClick += new EventHandler(this.lblDown_Click);
            this.lblDown.Click += new EventHandler(this.lblDown_Click);
            this.lblDown.MouseDown += new MouseEventHandler(this.lblDown_MouseDown);
            this.lblDown.MouseUp += new MouseEventHandler(this.lblDown_MouseUp);
            // 
            // lblBoard
            // 
            this.lblBoard.BackColor = Color.Transparent;
            this.lblBoard.BorderStyle = BorderStyle.Fixed3D;
            this.lblBoard.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblBoard.Location = new Point(12, 111);
            this.lblBoard.Name = "lblBoard";
            this.lblBoard.Size = new Size(128, 33);
            this.lblBoard.TabIndex = 24;
            this.lblBoard.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // Form1
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.BackgroundImage = Properties.Resources.back_head;
            this.BackgroundImageLayout = ImageLayout.None;
            this.ClientSize = new Size(716, 537);
            this.Controls.Add(this.lblBoard);
            this.Controls.Add(this.lblDown);
            this.Controls.Add(this.lblUp);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FliteDeck Master";
            this.Load += new EventHandler(this.Form1_Load);
            this.Paint += new PaintEventHandler(this.Form1_Paint);
            this.FormClosed += new FormClosedEventHandler(this.Form1_FormClosed);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Releases the shared GDI objects and, if this instance opened the driver, closes it
        /// again.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            BlueTextBrush.Dispose();
            lightFaceBrush.Dispose();
            PanelFont.Dispose();
            BigFont.Dispose();
			
            // Skipped in demo mode, where FD_Initialize was never called, and after a failed init,
            // where there is nothing to release.
            if ( bInitFdDrv && !bOnDevelop )
                FD_UnInitialize();
        }

        /// <summary>
        /// The constructor cannot end the form itself, so a failed driver init is turned into a
        /// close here, after the error message has already been shown.
        /// </summary>
        void Form1_Load(object sender, EventArgs e)
        {
            if ( !bInitFdDrv )
                Close();
        }

        /// <summary>
        /// Draws the left column background (x 0..150 from y 73 down), a black line across under
        /// the header image and down the column's right edge, and a gray line at x 0.
        /// </summary>
        void Form1_Paint(object sender, PaintEventArgs e)
        {
            Graphics canvas = e.Graphics;
            Rectangle aBounds = new Rectangle(0, 73, 150, 467);
            canvas.FillRectangle(lightFaceBrush, aBounds);
            Pen lightPen = new Pen(Brushes.Black);
            canvas.DrawLine(lightPen, 0, 73, this.Width, 73);
            canvas.DrawLine(lightPen, 150, 73, 150, 540);
            lightPen.Dispose();
            lightPen = new Pen(Brushes.Gray);
            canvas.DrawLine(lightPen, 0, 73, 0, 540);
            lightPen.Dispose();
        }

        /// <summary>
        /// Reads each support flag from the SDK once; in demo mode every feature is treated as
        /// supported so all pages can be tried without hardware.
        /// </summary>
        private void CheckBoardFunction()
        {
            if (bOnDevelop)
            {
                bSupportGpio = bSupportSmbus = bSupportLcd = bSupportWdt = bSupportHwm = true;
                return;
            }
            bSupportGpio = FDSdk_SupportGpio();
            bSupportSmbus = FDSdk_SupportSmbus();
            bSupportLcd = FDSdk_SupportLcdBlt();
            bSupportWdt = FDSdk_SupportWdt();
            bSupportHwm = FDSdk_SupportHardwareMonitor();
        }

        /// <summary>
        /// Press feedback: MouseDown swaps in the pressed image and MouseUp restores the normal
        /// one. The Start, Stop, Refresh, arrow and select labels below follow the same pattern
        /// with their own images.
        /// </summary>
        private void lblUp_MouseDown(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.up_d;
        }
        private void lblUp_MouseUp(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.up_n;
        }
        private void lblDown_MouseDown(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.down_d;
        }
        private void lblDown_MouseUp(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.down_n;
        }

        /// <summary>
        /// The arrows step through MainPages; what happens at the first or last page is left to
        /// PageList.
        /// </summary>
        private void lblUp_Click(object sender, EventArgs e)
        {
            MainPages.MovePrevPage();
        }

        private void lblDown_Click(object sender, EventArgs e)
        {
            MainPages.MoveNextPage();
        }

        /// <summary>
        /// A click on the tab that is already selected is ignored, so ChangePage only runs for a
        /// real change.
        /// </summary>
        private void TabMain_Click(object sender, EventArgs e)
        {
            int nIndex = MainPages.IndexOf(sender);
            if (nIndex == MainPages.SelectedIndex())
                return;
            MainPages.ChangePage(sender);
        }

        /// <summary>
        /// Creates the three main pages with tabs stacked in the left column and content panels to
        /// the right, fills each page, and selects CONTROL.
        /// </summary>
        private void InitMainPanel()
        {
            Point tabLocation = new Point(1, 225);
            Size tabSize = new Size(149, 40);
            Point panelLocation = new Point(160, 80);
            Size panelSize = new Size(548, 455);

            // The array order fixes the page indices 0 to 2 that the Init*Panel calls below rely
            // on.
            string[] strTitle = new string[3] { "CONTROL", "MONITOR", "INFORMATION" };

            MainPages = new PageList(3, this);
            MainPages.PageDirection = PageList.PageStyle.UserDefine;
            for (int i = 0; i < 3; ++i)
            {
                MainPages[i].SetImage(Properties.Resources.select, null);
                MainPages[i].SetUnSelColor(Color.Transparent, Color.Transparent);

                TabLabel tabLabel = MainPages[i].Label;
                tabLabel.Font = BigFont;
                tabLabel.Location = tabLocation;
                // The tabs are 64 px apart, so they land at y 225, 289 and 353, between lblUp (y
                // 155) and lblDown (y 483).
                tabLocation.Y += 64;
                tabLabel.Size = tabSize;
                tabLabel.Text = strTitle[i];
                tabLabel.TextAlign = ContentAlignment.MiddleCenter;
                tabLabel.BackColor = Color.Transparent;
                tabLabel.Click += new EventHandler(TabMain_Click);

                Panel aPanel = MainPages[i].Panel;
                aPanel.Font = BigFont;
                aPanel.Location = panelLocation;
                aPanel.Size = panelSize;
            }

            // Each sub-builder adds its own tabs and panels inside the given page panel, so these
            // calls must follow the loop that sizes the page panels.
            InitHwControlPanel(MainPages[0].Panel);
            InitMonitorPanel(MainPages[1].Panel);
            InitInfoPanel(MainPages[2].Panel);

            // Starts on CONTROL; HwControlPages has already selected its GPIO sub-page inside it.
            MainPages.ChangePage(MainPages[0].Label);
        }

        /// <summary>
        /// Enables or disables each page according to the support flags, and for LCD also loads the
        /// current backlight state.
        /// </summary>
        void SetAllPanelInfo()
        {
            // lblSubmit follows GPIO because GPIO is the sub-page shown first; TabHwControl_Click
            // copies the enabled state of whichever sub-page is chosen later.
            lblSubmit.Enabled = HwControlPages[eHwIndexGpio].Panel.Enabled = bSupportGpio;
            HwControlPages[eHwIndexSmbus].Panel.Enabled = bSupportSmbus;
            // SetLcdStatus sets the LCD panel's Enabled itself and, when supported, reads the
            // switch and brightness from the driver.
            SetLcdStatus(bSupportLcd);

            // Voltage and fan/temperature both depend on the one hardware-monitor flag; the
            // CPU/memory, HDD and S.M.A.R.T. pages stay enabled in every case.
            MonitorPages[eMoniIndexWdt].Panel.Enabled = bSupportWdt;
            MonitorPages[eMoniIndexVolt].Panel.Enabled = bSupportHwm;
            MonitorPages[eMoniIndexFanTemp].Panel.Enabled = bSupportHwm;
        }

        /// <summary>
        /// Press feedback for the SUBMIT label, using the same pressed/normal image swap as the
        /// arrows.
        /// </summary>
        void lblSubmit_MouseDown(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.icon_1_d;
        }
        void lblSubmit_MouseUp(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.icon_1_n;
        }

        /// <summary>
        /// Writes every selected output pin from its button's high/low state, then reads every
        /// selected input pin into its button. Unselected buttons are left alone.
        /// </summary>
        void DoGpioFunc()
        {
            foreach (CGpioButton btn in btnGpOut)
            {
                // In demo mode nothing is written; the button keeps whatever level the user set.
                if (btn.Selected && !bOnDevelop)
                    FDGpio_Write(btn.PinId, (byte)(btn.IsHigh() ? 1 : 0));
            }
            byte aByte;
            Random rnd;
            foreach (CGpioButton btn in btnGpIn)
            {
                if (btn.Selected)
                {
                    if (bOnDevelop)
                    {
                        // Demo input: Next(256) below 128 gives 0, otherwise 1, so each level
                        // comes up about half the time.
                        rnd = new Random();
                        aByte = (byte)((rnd.Next(256) < 128) ? 0 : 1);
                    }
                    else
                        FDGpio_Read(btn.PinId, out aByte);

                    // Any non-zero value read back is shown as high.
                    if (0 == aByte)
                        btn.SetLow();
                    else
                        btn.SetHigh();
                }
            }
        }

        void DoSmbusFunc()
        {
            // Convert.ToByte(text, 16) accepts the up to two hex digits the boxes allow, e.g. "A0"
            // gives 160; an empty box makes it throw, and the catch turns every such failure into
            // one message.
            try
            {
                // Assign Byte Variable
                byte ByteAddr = Convert.ToByte(edtSmbusAddr.Text, 16);
                byte ByteOffset = Convert.ToByte(edtSmbusOffset.Text, 16);
                // Default shown in demo read mode, where no driver read replaces it.
                byte ByteData = 0x80;
                // mSmbusRw is true in write mode, toggled by SmbusRw_Click; the value box is
                // parsed only then.
                if (mSmbusRw)
                {
                    ByteData = Convert.ToByte(edtSmbusValue.Text, 16);
                    if (!bOnDevelop)
                        FDSmbus_WriteByte(ByteAddr, ByteOffset, ByteData);
                }
                else
                {
                    if (!bOnDevelop)
                        FDSmbus_ReadByte(ByteAddr, ByteOffset, out ByteData);
                    // Shown as two uppercase hex digits, e.g. 10 becomes "0A", which round-trips
                    // through Edit_KeyPress and the MaxLength of 2.
                    edtSmbusValue.Text = ByteData.ToString("X2");
                }
            }
            catch
            {
                MessageBox.Show("Data is wrong!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Only echoes the SPI address and data into the window caption; no driver call is made.
        /// </summary>
        void DoSpiFunc()
        {
            Text = "SPI:Addr=" + edtSpiAddr.Text + ", Data=" + edtSpiData.Text;
        }

        /// <summary>
        /// Runs the action of the visible control sub-page; the LCD page has no case because its
        /// controls act immediately and TabHwControl_Click hides SUBMIT there.
        /// </summary>
        private void lblSubmit_Click(object sender, EventArgs e)
        {
            switch (HwControlPages.SelectedIndex())
            {
                case eHwIndexGpio:
                    DoGpioFunc();
                    break;
                case eHwIndexSmbus:
                    DoSmbusFunc();
                    break;
            }
        }

        /// <summary>
        /// Builds the SUBMIT label and the three control sub-pages with tabs along the top, fills
        /// each sub-page, then selects GPIO.
        /// </summary>
        private void InitHwControlPanel(Control aControl)
        {
            Point tabLocation = new Point(0, 0);
            Size tabSize = new Size(134, 32);
            Point panelLocation = new Point(0, 32);
            Size panelSize = new Size(548, 361);

            // SUBMIT belongs to the CONTROL page itself, below the sub-panels (they span y 32..393
            // and it starts at y 407), so one label serves both GPIO and SMBUS.
            lblSubmit = new Label();
            aControl.Controls.Add(lblSubmit);
            lblSubmit.ForeColor = Color.White;
            lblSubmit.Text = "SUBMIT";
            lblSubmit.TextAlign = ContentAlignment.MiddleCenter;
            lblSubmit.Image = Properties.Resources.icon_1_n;
            lblSubmit.Location = new Point(234, 407);
            lblSubmit.Size = new Size(121, 39);
            lblSubmit.MouseDown += new MouseEventHandler(lblSubmit_MouseDown);
            lblSubmit.MouseUp += new MouseEventHandler(lblSubmit_MouseUp);
            lblSubmit.Click += new EventHandler(lblSubmit_Click);
            lblSubmit.DoubleClick += new EventHandler(lblSubmit_Click);

            string[] strTitle = new string[3] { "GPIO", "SMBUS", "LCD" };

            HwControlPages = new PageList(strTitle.Length, aControl);
            for (int i = 0; i < strTitle.Length; ++i)
            {
                TabLabel tabLabel = HwControlPages[i].Label;
                tabLabel.Location = tabLocation;
                // Tabs are 134 px wide and 138 px apart, so they start at x 0, 138 and 276.
                tabLocation.X += 138;
                tabLabel.Size = tabSize;
                tabLabel.Text = strTitle[i];
                tabLabel.TextAlign = ContentAlignment.MiddleCenter;
                tabLabel.Click += new EventHandler(TabHwControl_Click);

                Panel aPanel = HwControlPages[i].Panel;
                aPanel.Location = panelLocation;
                aPanel.Size = panelSize;
                aPanel.BackColor = FD_Color.FaceBlueColor;
            }
            // Must run after the loop so each builder gets a panel that is already positioned and
            // sized.
            InitGpioPanel(HwControlPages[eHwIndexGpio].Panel);
            InitSmbusPanel(HwControlPages[eHwIndexSmbus].Panel);
            InitLcdPanel(HwControlPages[eHwIndexLcd].Panel);

            HwControlPages.ChangePage(HwControlPages[eHwIndexGpio].Label);
        }

        /// <summary>
        /// Ignores a click on the current tab; otherwise updates SUBMIT for the target sub-page
        /// before switching to it.
        /// </summary>
        private void TabHwControl_Click(object sender, EventArgs e)
        {
            int nIndex = HwControlPages.IndexOf(sender);
            if (nIndex == HwControlPages.SelectedIndex())
                return;

            // SUBMIT is hidden on the LCD tab and mirrors the target panel's Enabled state, which
            // SetAllPanelInfo derived from the support flags.
            lblSubmit.Visible = !(eHwIndexLcd == nIndex);
            lblSubmit.Enabled = HwControlPages[nIndex].Panel.Enabled;
            HwControlPages.ChangePage(sender);
        }

        /// <summary>
        /// mBltBrightness is the number of lit segments, 0..MaxBltBrightness; PicBrightnessDegree
        /// holds one image box per segment, created by InitLcdPanel.
        /// </summary>
        private int mBltBrightness = 0;
        private PictureBox[] PicBrightnessDegree;

        /// <summary>
        /// Clamps the requested level into 0..MaxBltBrightness, repaints only the segments between
        /// the old and new level, and then sends the level to the hardware.
        /// </summary>
        void AssignBrightness(int nB)
        {
            if (nB < 0)
                nB = 0;
            else if (nB > MaxBltBrightness)
                nB = MaxBltBrightness;

            // Only the segments in between change: going from 5 to 3 turns segments 3 and 4 off;
            // going from 3 to 5 turns them on.
            if (mBltBrightness > nB)
            {
                for (int i = nB; i < mBltBrightness; ++i)
                    PicBrightnessDegree[i].Image = Properties.Resources.LCD_n;
                mBltBrightness = nB;
            }
            else if (mBltBrightness < nB)
            {
                for (int i = mBltBrightness; i < nB; ++i)
                    PicBrightnessDegree[i].Image = Properties.Resources.LCD_d;
                mBltBrightness = nB;
            }
            // Sent on every call, including when clamping left the level unchanged; the level is
            // scaled to a byte, e.g. 5 gives 5*255/10 = 127 and 10 gives 255.
            if (!bOnDevelop)
                FDLcdBlt_SetBrightness((byte)(mBltBrightness * 255 / MaxBltBrightness));
        }
        /// <summary>
        /// ++ and -- on this property go through the getter and then the setter, so
        /// AssignBrightness clamps them and the level stays at 0 or 10 at the ends.
        /// </summary>
        public int BltBrightness
        {
            get
            {
                return mBltBrightness;
            }
            set
            {
                AssignBrightness(value);
            }
        }

        /// <summary>
        /// Number of brightness segments and the divisor for the 0..255 byte scaling in
        /// AssignBrightness and SetLcdStatus.
        /// </summary>
        public int MaxBltBrightness
        {
            get
            {
                return 10;
            }
        }

        /// <summary>
        /// Press feedback for the left and right brightness arrows.
        /// </summary>
        void lcdLeft_MouseUp(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.left_n;
        }
        void lcdLeft_MouseDown(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.left_d;
        }
        /// <summary>
        /// Lowers the level by one step through BltBrightness, so the hardware is updated as well.
        /// </summary>
        void lcdLeft_Click(object sender, EventArgs e)
        {
            --BltBrightness;
        }
        void lcdRight_MouseUp(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.right_n;
        }
        void lcdRight_MouseDown(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.right_d;
        }
        void lcdRight_Click(object sender, EventArgs e)
        {
            ++BltBrightness;
        }
        /// <summary>
        /// Sets only the cached state; it changes neither the hardware nor the power label's image.
        /// </summary>
        public void SetLcdPower(bool b)
        {
            LcdPower = b;
        }
        /// <summary>
        /// The image is picked from the state before the toggle, then the flag flips and the new
        /// state goes to the hardware as 1 or 0; e.g. with LcdPower true a click shows icon_ON and
        /// switches the backlight off.
        /// </summary>
        void lcdPower_Click(object sender, EventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = LcdPower ? Properties.Resources.icon_ON : Properties.Resources.icon_OFF;
            LcdPower = !LcdPower;
            if (!bOnDevelop)
                FDLcdBlt_SetSwitch((byte)(LcdPower ? 1 : 0));
        }
        /// <summary>
        /// Fills a vertical gradient band behind the power button (y 220, 138 high, 3 px in from
        /// each side) and draws the "Brightness" caption above the segment row.
        /// </summary>
        private void LcdPanel_Paint(object sender, PaintEventArgs e)
        {
            Control panel = (Control)sender;
            Graphics g = e.Graphics;
            Font aFont = BigFont;
            Rectangle aBounds = new Rectangle(3, 220, panel.Width - 6, 138);
            LinearGradientBrush backBrush = new LinearGradientBrush(aBounds, FD_Color.FaceGrayStartColor, FD_Color.FaceGrayEndColor, LinearGradientMode.Vertical);
            g.FillRectangle(backBrush, aBounds);
            backBrush.Dispose();

            PointF textPoint = new PointF(216.0f, 37.0f);
            g.DrawString("Brightness", aFont, Brushes.White, textPoint);
        }

        /// <summary>
        /// Lays out a left arrow, a row of MaxBltBrightness segment images, a right arrow and a
        /// power button, all at fixed pixel positions.
        /// </summary>
        private void InitLcdPanel(Panel aPanel)
        {
            Point location = new Point(4, 80);
            Size size = new Size(64, 107);

            Size sizeBar = new Size(42, 107);
            Label aLabel = new Label();
            aLabel.AutoSize = false;
            aLabel.Image = Properties.Resources.left_n;
            aLabel.MouseDown += new MouseEventHandler(lcdLeft_MouseDown);
            aLabel.MouseUp += new MouseEventHandler(lcdLeft_MouseUp);
            aLabel.Click += new EventHandler(lcdLeft_Click);
            aLabel.DoubleClick += new EventHandler(lcdLeft_Click);
            aLabel.Location = location;
            aLabel.Size = size;
            aPanel.Controls.Add(aLabel);

            // Segments start right after the 64 px left arrow at x 68 and step 40 px (42 wide,
            // overlapping by 2), so the tenth spans 428..470 and the right arrow starts at x 468.
            location.X += size.Width;
            PicBrightnessDegree = new PictureBox[MaxBltBrightness];
            for (int i = 0; i < MaxBltBrightness; ++i)
            {
                PictureBox aPic = new PictureBox();
                PicBrightnessDegree[i] = aPic;
                aPic.Image = Properties.Resources.LCD_n;
                aPic.Location = location;
                location.X += sizeBar.Width - 2;
                aPic.Size = sizeBar;
                aPanel.Controls.Add(aPic);
            }

            aLabel = new Label();
            aLabel.AutoSize = false;
            aLabel.Image = Properties.Resources.right_n;
            aLabel.MouseDown += new MouseEventHandler(lcdRight_MouseDown);
            aLabel.MouseUp += new MouseEventHandler(lcdRight_MouseUp);
            aLabel.Click += new EventHandler(lcdRight_Click);
            aLabel.DoubleClick += new EventHandler(lcdRight_Click);
            aLabel.Location = location;
            aLabel.Size = size;
            aPanel.Controls.Add(aLabel);

            // The power label starts with icon_OFF; lcdPower_Click is the only place that replaces
            // the image.
            aLabel = new Label();
            aLabel.AutoSize = false;
            aLabel.Image = Properties.Resources.icon_OFF;
            aLabel.Click += new EventHandler(lcdPower_Click);
            aLabel.DoubleClick += new EventHandler(lcdPower_Click);
            aLabel.Location = new Point(163, 259);
            aLabel.Size = new Size(237, 93);
            aPanel.Controls.Add(aLabel);

            aPanel.Paint += new PaintEventHandler(LcdPanel_Paint);
        }
        /// <summary>
        /// When b is true, reads the backlight switch and brightness and shows them; in every case
        /// it enables or disables the LCD panel to match b.
        /// </summary>
        public void SetLcdStatus(bool b)
        {
            if ( b )
            {
                byte bState = 1;
                if (!bOnDevelop)
                    FDLcdBlt_GetSwitch(out bState);
                SetLcdPower(0 != bState);
	
                // Fallback level used in demo mode, where no driver read replaces it.
                byte byBrightness = 0x37;
                if ( !bOnDevelop )
                    FDLcdBlt_GetBrightness(out byBrightness);
                // Rounds the 0..255 byte to a 0..10 level as (byte + 24) * 10 / 255: 255 gives 10,
                // 128 gives 5, 0 gives 0. AssignBrightness then writes the rounded level back, so
                // 128 is stored again as 127.
                AssignBrightness( ( byBrightness + 255/MaxBltBrightness -1  ) * MaxBltBrightness / 255 );
            }
            HwControlPages[eHwIndexLcd].Panel.Enabled = b;
        }

        /// <summary>
        /// Upper-cases the typed character and discards anything that is not a control key, a digit
        /// or A..F, so with MaxLength 2 the boxes take at most two hex digits.
        /// </summary>
        void Edit_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.KeyChar = Char.ToUpper(e.KeyChar);
            e.Handled = !char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar)
                            && (e.KeyChar < 'A' || e.KeyChar > 'F');
        }

        /// <summary>
        /// State for the SPI panel: mSpiRw toggles between read (false) and write (true), and the
        /// two boxes hold hex address and data text.
        /// </summary>
        private bool mSpiRw;
        private TextBoxBase edtSpiAddr;
        private TextBoxBase edtSpiData;

        /// <summary>
        /// Draws the SPI captions next to the edit rows at y 37 and 92, "(Hex)" to their right, and
        /// the Read/Write caption above the toggle label.
        /// </summary>
        void SpiPanel_Paint(object sender, PaintEventArgs e)
        {
            int shiftY = 37;
            int offsetY = 55;
            Graphics g = e.Graphics;
            Font aFont = BigFont;

            PointF textPoint = new PointF(58.0f, shiftY);
            g.DrawString("SPI Address", aFont, Brushes.White, textPoint);

            textPoint.X = 120.0f;
            textPoint.Y += offsetY;
            g.DrawString("Data", aFont, Brushes.White, textPoint);

            textPoint.X = 414.0f;
            textPoint.Y = shiftY;
            g.DrawString("(Hex)", aFont, Brushes.White, textPoint);

            textPoint.X = 414.0f;
            textPoint.Y += offsetY;
            g.DrawString("(Hex)", aFont, Brushes.White, textPoint);

            textPoint.X = 235.0f;
            textPoint.Y = 225.0f;
            g.DrawString("Read/Write", aFont, BlueTextBrush, textPoint);
        }

        /// <summary>
        /// Flips read/write mode and shows the matching icon on the clicked label.
        /// </summary>
        void SpiRw_Click(object sender, EventArgs e)
        {
            mSpiRw = !mSpiRw;
            Label aLabel = (Label)sender;
            aLabel.Image = mSpiRw ? Properties.Resources.icon_W : Properties.Resources.icon_R;
        }

        /// <summary>
        /// Adds two-digit hex boxes for address and data (55 px apart) and a read/write toggle
        /// label, and hooks the caption painter.
        /// </summary>
        private void InitSpiPanel(Panel aPanel)
        {
            Point editLocation = new Point(213, 37);
            Size editSize = new Size(175, 29);

            edtSpiAddr = new TextBox();
            edtSpiAddr.Location = editLocation;
            edtSpiAddr.Size = editSize;
            edtSpiAddr.MaxLength = 2;
            edtSpiAddr.KeyPress += new KeyPressEventHandler(Edit_KeyPress);
            aPanel.Controls.Add(edtSpiAddr);

            editLocation.Y += 55;
            edtSpiData = new TextBox();
            edtSpiData.MaxLength = 2;
            edtSpiData.Location = editLocation;
            edtSpiData.Size = editSize;
            edtSpiData.KeyPress += new KeyPressEventHandler(Edit_KeyPress);
            aPanel.Controls.Add(edtSpiData);
            Label aLabel = new Label();
            aLabel.AutoSize = false;
            aLabel.Image = Properties.Resources.icon_R;
            aLabel.Click += new EventHandler(SpiRw_Click);
            aLabel.DoubleClick += new EventHandler(SpiRw_Click);
            aLabel.Location = new Point(163, 255);
            aLabel.Size = new Size(237, 93);
            aPanel.Controls.Add(aLabel);

            aPanel.Paint += new PaintEventHandler(SpiPanel_Paint);
        }

        /// <summary>
        /// mSmbusRw starts false (read), which matches the initial icon_R image and the disabled
        /// value box set in InitSmbusPanel.
        /// </summary>
        private bool mSmbusRw;
        private TextBoxBase edtSmbusAddr;
        private TextBoxBase edtSmbusOffset;
        private TextBoxBase edtSmbusValue;

        /// <summary>
        /// Paints a gradient band behind the read/write toggle and draws the captions in line with
        /// the three edit rows at y 37, 92 and 147, with "(Hex)" to their right.
        /// </summary>
        void SmbusPanel_Paint(object sender, PaintEventArgs e)
        {
            Control panel = (Control)sender;
            int shiftY = 37;
            int offsetY = 55;
            Graphics g = e.Graphics;
            Font aFont = BigFont;

            Rectangle aBounds = new Rectangle(3, 220, panel.Width - 6, 138);
            LinearGradientBrush backBrush = new LinearGradientBrush(aBounds, FD_Color.FaceGrayStartColor, FD_Color.FaceGrayEndColor, LinearGradientMode.Vertical);
            g.FillRectangle(backBrush, aBounds);
            backBrush.Dispose();

            PointF textPoint = new PointF(45.0f, shiftY);
            g.DrawString("Slave Address", aFont, Brushes.White, textPoint);

            textPoint.X = 115.0f;
            textPoint.Y += offsetY;
            g.DrawString("Offset", aFont, Brushes.White, textPoint);

            textPoint.X = 115.0f;
            textPoint.Y += offsetY;
            g.DrawString("Value", aFont, Brushes.White, textPoint);

            textPoint.X = 414.0f;
            textPoint.Y = shiftY;
            g.DrawString("(Hex)", aFont, Brushes.White, textPoint);

            textPoint.X = 414.0f;
            textPoint.Y += offsetY;
            g.DrawString("(Hex)", aFont, Brushes.White, textPoint);

            textPoint.X = 414.0f;
            textPoint.Y += offsetY;
            g.DrawString("(Hex)", aFont, Brushes.White, textPoint);

            textPoint.X = 235.0f;
            textPoint.Y = 225.0f;
            g.DrawString("Read/Write", aFont, BlueTextBrush, textPoint);
        }

        /// <summary>
        /// Flips read/write mode, shows the matching icon, and enables the value box only in write
        /// mode, the one mode where DoSmbusFunc parses it.
        /// </summary>
        void SmbusRw_Click(object sender, EventArgs e)
        {
            mSmbusRw = !mSmbusRw;
            Label aLabel = (Label)sender;
            aLabel.Image = mSmbusRw ? Properties.Resources.icon_W : Properties.Resources.icon_R;
            edtSmbusValue.Enabled = mSmbusRw;
        }
        /// <summary>
        /// Creates the address, offset and value boxes (55 px apart, two hex digits each) and the
        /// read/write toggle, then hooks the painter.
        /// </summary>
        private void InitSmbusPanel(Panel aPanel)
        {
            Point editLocation = new Point(213, 37);
            Size editSize = new Size(175, 29);

            edtSmbusAddr = new TextBox();
            edtSmbusAddr.MaxLength = 2;
            edtSmbusAddr.Location = editLocation;
            edtSmbusAddr.Size = editSize;
            edtSmbusAddr.KeyPress += new KeyPressEventHandler(Edit_KeyPress);
            aPanel.Controls.Add(edtSmbusAddr);

            editLocation.Y += 55;
            edtSmbusOffset = new TextBox();
            edtSmbusOffset.MaxLength = 2;
            edtSmbusOffset.Location = editLocation;
            edtSmbusOffset.Size = editSize;
            edtSmbusOffset.KeyPress += new KeyPressEventHandler(Edit_KeyPress);
            aPanel.Controls.Add(edtSmbusOffset);

            editLocation.Y += 55;
            edtSmbusValue = new TextBox();
            edtSmbusValue.MaxLength = 2;
            edtSmbusValue.Location = editLocation;
            edtSmbusValue.Size = editSize;
            edtSmbusValue.KeyPress += new KeyPressEventHandler(Edit_KeyPress);
            aPanel.Controls.Add(edtSmbusValue);
            // Disabled to match the initial read mode, where the value box only displays results.
            edtSmbusValue.Enabled = false;

            Label aLabel = new Label();
            aLabel.AutoSize = false;
            aLabel.Image = Properties.Resources.icon_R;
            aLabel.Click += new EventHandler(SmbusRw_Click);
            aLabel.DoubleClick += new EventHandler(SmbusRw_Click);
            aLabel.Location = new Point(163, 255);
            aLabel.Size = new Size(237, 93);
            aPanel.Controls.Add(aLabel);

            aPanel.Paint += new PaintEventHandler(SmbusPanel_Paint);
        }

        /// <summary>
        /// Input and output button arrays created by SetGpCount; they stay null until SetGpioInfo
        /// runs, which happens only when GPIO is supported.
        /// </summary>
        private CGpioButton[] btnGpIn;
        private CGpioButton[] btnGpOut;

        /// <summary>
        /// Draws the "IN" and "OUT" captions above the input grid (from y 30) and the output grid
        /// (from y 185).
        /// </summary>
        void GpioPanel_Paint(object sender, PaintEventArgs e)
        {
            int offsetX = 250;
            Graphics g = e.Graphics;
            Font aFont = BigFont;

            PointF textPoint = new PointF(10 + offsetX, 5);
            g.DrawString("IN", aFont, Brushes.White, textPoint);

            textPoint = new PointF(3 + offsetX, 160);
            g.DrawString("OUT", aFont, Brushes.White, textPoint);
        }

        void gpioSel_MouseUp(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.icon_2_n;
        }
        void gpioSel_MouseDown(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.icon_2_d;
        }

        /// <summary>
        /// Sets the selection flag on every input and output button; only selected buttons take
        /// part in DoGpioFunc.
        /// </summary>
        void SetGpioSelected(bool bSel)
        {
            for (int i = 0; i < btnGpIn.Length; ++i)
                btnGpIn[i].Selected = bSel;
            for (int i = 0; i < btnGpOut.Length; ++i)
                btnGpOut[i].Selected = bSel;
        }

        void gpioSelAll_Click(object sender, EventArgs e)
        {
            SetGpioSelected(true);
        }

        void gpioCancel_Click(object sender, EventArgs e)
        {
            SetGpioSelected(false);
        }

        /// <summary>
        /// Disposes each button, which also takes it off its parent panel, and clears the caller's
        /// field through ref.
        /// </summary>
        void GpButtonDispose(ref CGpioButton[] pBtn)
        {
            if (pBtn == null)
                return;

            for (uint i = 0; i < pBtn.Length; ++i)
                pBtn[i].Dispose();
            pBtn = null;
        }

        /// <summary>
        /// Replaces both button grids with new ones sized from the given counts; inputs and outputs
        /// are numbered from 0 in their own grid.
        /// </summary>
        public void SetGpCount(Control aControl, int nGpInCount, int nGpOutCount)
        {
            int offsetX = 34;
            int offsetY = 30;
            Point location = new Point(offsetX, offsetY);
            Size size = new Size(60, 60);

            if (btnGpIn != null)
                GpButtonDispose(ref btnGpIn);
            btnGpIn = new CGpioButton[nGpInCount];
            for (int i = 0; i < nGpInCount; ++i)
            {
                CGpioButton aButton = new CGpioButton();
                btnGpIn[i] = aButton;
                aControl.Controls.Add(aButton);
                // Eight buttons per row in 60 px cells: input 9 lands in column 1, row 1, i.e. at
                // (94, 90).
                location.X = offsetX + size.Width * (i % 8);
                location.Y = offsetY + size.Height * (i / 8);
                aButton.Location = location;
                aButton.Size = size;
                aButton.SetGpIn();
                aButton.Number = i;
            }

            // The output grid uses the same columns but starts at y 185.
            offsetY = 185;
            if (btnGpOut != null)
                GpButtonDispose(ref btnGpOut);
            btnGpOut = new CGpioButton[nGpOutCount];
            for (int i = 0; i < nGpOutCount; ++i)
            {
                CGpioButton aButton = new CGpioButton();
                btnGpOut[i] = aButton;
                aControl.Controls.Add(aButton);
                location.X = offsetX + size.Width * (i % 8);
                location.Y = offsetY + size.Height * (i / 8);
                aButton.Location = location;
                aButton.Size = size;
                aButton.SetGpOut();
                aButton.Number = i;
            }
        }

        /// <summary>
        /// Gets the pin lists from the driver (or 16 demo pins each way), rebuilds the grids, and
        /// stores each button's pin id.
        /// </summary>
        void SetGpioInfo()
        {
            if (!bSupportGpio)
                return;

            TFDGpioInfo info = new TFDGpioInfo(0);
            if ( bOnDevelop )
            {
                // Demo pins: inputs take the even ids 0..30 and outputs the odd ids 1..31, within
                // the 32-entry arrays.
                int nNum = 16;
                info.nGPONum = info.nGPINum = (byte)nNum;
                for (int i = 0; i < info.nGPINum; ++i)
                {
                    info.auGPIList[i] = (byte)(2 * i);
                    info.auGPOList[i] = (byte)(2 * i + 1);
                }
            }
            else
                FDGpio_GetInfo(ref info);

            // Button i gets the i-th pin id from the list; the counts come from the same struct,
            // so they index within the filled part of each array.
            SetGpCount(HwControlPages[eHwIndexGpio].Panel, info.nGPINum, info.nGPONum);
            for (int i = 0; i < info.nGPINum; ++i)
                btnGpIn[i].PinId = info.auGPIList[i];
            for (int i = 0; i < info.nGPONum; ++i)
                btnGpOut[i].PinId = info.auGPOList[i];
        }

        /// <summary>
        /// Adds the "SELECT ALL" and "CANCEL ALL SELECT" labels at y 320 (x 34 and 320) and hooks
        /// the IN/OUT caption painter.
        /// </summary>
        void InitGpioPanel(Panel aPanel)
        {
            Point location = new Point(34, 320);
            Size size = new Size(198, 31);
            aPanel.Font = PanelFont;
            Label aLabel = new Label();
            aLabel.AutoSize = false;
            aLabel.Image = Properties.Resources.icon_2_n;
            aLabel.MouseDown += new MouseEventHandler(gpioSel_MouseDown);
            aLabel.MouseUp += new MouseEventHandler(gpioSel_MouseUp);
            aLabel.Click += new EventHandler(gpioSelAll_Click);
            aLabel.DoubleClick += new EventHandler(gpioSelAll_Click);
            aLabel.Location = location;
            aLabel.Size = size;
            aLabel.ForeColor = Color.FromArgb(0, 102, 255);
            aLabel.Text = "SELECT ALL";
            aLabel.TextAlign = ContentAlignment.MiddleCenter;
            aPanel.Controls.Add(aLabel);

            aLabel = new Label();
            aLabel.AutoSize = false;
            aLabel.Image = Properties.Resources.icon_2_n;
            aLabel.MouseDown += new MouseEventHandler(gpioSel_MouseDown);
            aLabel.MouseUp += new MouseEventHandler(gpioSel_MouseUp);
            aLabel.Click += new EventHandler(gpioCancel_Click);
            aLabel.DoubleClick += new EventHandler(gpioCancel_Click);
            location.X += 286;
            aLabel.Location = location;
            aLabel.Size = size;
            aLabel.ForeColor = Color.FromArgb(0, 102, 255);
            aLabel.Text = "CANCEL ALL SELECT";
            aLabel.TextAlign = ContentAlignment.MiddleCenter;
            aPanel.Controls.Add(aLabel);

            aPanel.Paint += new PaintEventHandler(GpioPanel_Paint);
        }

        /// <summary>
        /// MonitorPages holds the six monitor sub-pages; monitorTimer drives DoMonitor;
        /// selMonitorIndex is the page DoMonitor refreshes and starts at 0, the watchdog page.
        /// </summary>
        private PageList MonitorPages;
        private System.Windows.Forms.Timer monitorTimer;
        private int selMonitorIndex;

        /// <summary>
        /// Switches pages, records the new index, and refreshes it at once instead of waiting up to
        /// 1.5 s for the next tick.
        /// </summary>
        void TabMonitor_Click(object sender, EventArgs e)
        {
            MonitorPages.ChangePage(sender);
            selMonitorIndex = MonitorPages.SelectedIndex();
            DoMonitor();
        }

        /// <summary>
        /// Refreshes the recorded page. Only voltage, fan/temperature and CPU/memory are polled
        /// here; the watchdog has its own timer and the two disk pages refresh on VisibleChanged.
        /// </summary>
        void DoMonitor()
        {
            switch (selMonitorIndex)
            {
                case eMoniIndexVolt:
                    if ( bSupportHwm )
                        SetVoltageInfo();
                    break;
                case eMoniIndexFanTemp:
                    if ( bSupportHwm )
                        SetFanTempInfo();
                    break;
                case 3:
                    SetCpuMemInfo();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Tick handler; it runs every 1500 ms whether or not the MONITOR main page is visible.
        /// </summary>
        void MonitorTimerHandler(Object myObject, EventArgs myEventArgs)
        {
            DoMonitor();
        }

        /// <summary>
        /// Builds six monitor sub-pages with tabs along the top, fills each one, selects the
        /// watchdog page and starts the polling timer.
        /// </summary>
        private void InitMonitorPanel(Control aControl)
        {
            Point tabLocation = new Point(0, 0);
            Point panelLocation = new Point(0, 32);
            Size panelSize = new Size(548, 425);

            string[] strTitle = new string [6] { "Watchdog Timer",
                                                    "Voltage",
                                                    "Fan/Temperature",
                                                    "CPU/Memory Info",
                                                    "HDD Info",
                                                    "Drive S.M.A.R.T." };
            // Tab widths by index; each tab starts 5 px after the previous one ends.
            int[] aWidthList = { 180, 100, 180, 180, 100, 180 };

            MonitorPages = new PageList(strTitle.Length, aControl);
            for (int i = 0; i < strTitle.Length; ++i)
            {
                TabLabel tabLabel = MonitorPages[i].Label;
                tabLabel.Location = tabLocation;
                tabLocation.X += aWidthList[i] + 5;
                tabLabel.Size = new Size(aWidthList[i], 32);
                tabLabel.AutoSize = false;
                tabLabel.Text = strTitle[i];
                tabLabel.TextAlign = ContentAlignment.MiddleCenter;
                tabLabel.Click += new EventHandler(TabMonitor_Click);

                Panel aPanel = MonitorPages[i].Panel;
                aPanel.Location = panelLocation;
                aPanel.Size = panelSize;
                aPanel.BackColor = FD_Color.FaceBlueColor;
            }
            // Called once every tab label has its final size and position, and before the panels
            // are filled.
            MonitorPages.FinishLayout();

            InitWdtPanel(MonitorPages[0].Panel);
            InitVoltagePanel(MonitorPages[1].Panel);
            InitFanTemperaturePanel(MonitorPages[2].Panel);
            InitCpuMemPanel(MonitorPages[3].Panel);
            InitHddInfoPanel(MonitorPages[4].Panel);
            InitSmartPanel(MonitorPages[5].Panel);

            MonitorPages.ChangePage(MonitorPages[0].Label);
            // The timer is created only once even if this runs again; from here on it calls
            // DoMonitor every 1500 ms for the form's lifetime.
            if (monitorTimer == null)
            {
                monitorTimer = new System.Windows.Forms.Timer();
                monitorTimer.Tick += new EventHandler(MonitorTimerHandler);
            }
            monitorTimer.Enabled = true;
            monitorTimer.Interval = 1500;
        }

        /// <summary>
        /// Gives a label the "Start" image, text and press feedback; the caller attaches its own
        /// Click handlers.
        /// </summary>
        private void CreateStartMouseEvent(Label aLabel)
        {
            aLabel.Image = Properties.Resources.icon_3_n;
            aLabel.Text = "Start";
            aLabel.MouseDown += new MouseEventHandler(Start_MouseDown);
            aLabel.MouseUp += new MouseEventHandler(Start_MouseUp);
        }

        /// <summary>
        /// Same as CreateStartMouseEvent, for a "Stop" label.
        /// </summary>
        private void CreateStopMouseEvent(Label aLabel)
        {
            aLabel.Image = Properties.Resources.icon_4_n;
            aLabel.Text = "Stop";
            aLabel.MouseDown += new MouseEventHandler(Stop_MouseDown);
            aLabel.MouseUp += new MouseEventHandler(Stop_MouseUp);
        }

        void Start_MouseUp(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.icon_3_n;
        }
        void Start_MouseDown(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.icon_3_d;
        }
        void Stop_MouseUp(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.icon_4_n;
        }
        void Stop_MouseDown(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.icon_4_d;
        }

        /// <summary>
        /// Two labels placed at the same spot, with only one visible at a time, so they act as one
        /// Start/Stop toggle.
        /// </summary>
        private Label lblExtSmiStart;
        private Label lblExtSmiStop;

        /// <summary>
        /// Each handler only swaps which of the pair is visible; no driver call happens here.
        /// </summary>
        void ExtSmiStart_Click(object sender, EventArgs e)
        {
            lblExtSmiStart.Visible = false;
            lblExtSmiStop.Visible = true;
        }

        void ExtSmiStop_Click(object sender, EventArgs e)
        {
            lblExtSmiStart.Visible = true;
            lblExtSmiStop.Visible = false;
        }

        /// <summary>
        /// Builds the Start/Stop pair at (203, 232), with Stop hidden at first.
        /// </summary>
        private void InitExtSMIPanel(Control aControl)
        {
            Point location = new Point(203, 232);
            Size size = new Size(146, 58);
            Label aLabel = lblExtSmiStart = new Label();
            aLabel.AutoSize = false;
            CreateStartMouseEvent(aLabel);
            aLabel.Click += new EventHandler(ExtSmiStart_Click);
            aLabel.DoubleClick += new EventHandler(ExtSmiStart_Click);
            aLabel.Location = location;
            aLabel.Size = size;
            aLabel.TextAlign = ContentAlignment.MiddleCenter;
            aControl.Controls.Add(aLabel);

            aLabel = lblExtSmiStop = new Label();
            aLabel.AutoSize = false;
            aLabel.Visible = false;
            CreateStopMouseEvent(aLabel);
            aLabel.Click += new EventHandler(ExtSmiStop_Click);
            aLabel.DoubleClick += new EventHandler(ExtSmiStop_Click);
            aLabel.Location = location;
            aLabel.Size = size;
            aLabel.TextAlign = ContentAlignment.MiddleCenter;
            aControl.Controls.Add(aLabel);
        }


        /// <summary>
        /// Watchdog page state: the Start, Stop and Refresh labels, three indicator lights, the
        /// progress bar, the seconds readout and the timeout entry.
        /// </summary>
        private Label lblWdtStart;
        private Label lblWdtStop;
        private Label lblRefresh;
        private Label[] lblLight = new Label[3];
        /// <summary>
        /// One image per third of the countdown, indexed by the segment WdtShowProgress computes (0
        /// = last third, 2 = first third).
        /// </summary>
        private Image[] imgLight = { Properties.Resources.light_R, Properties.Resources.light_Y, Properties.Resources.light_G };
        /// <summary>
        /// Index of the light currently showing its coloured image; it starts at 0.
        /// </summary>
        private int mLastLight;
        /// <summary>
        /// Last timeout accepted by doWdtFunc, in seconds; it starts at 1 and WdtShowProgress
        /// divides by it.
        /// </summary>
        private int mWdtTimeout = 1;
        TextBox edtWdtSec;
        Label lblWdtSec;
        Label lblBar;
        private System.Windows.Forms.Timer WdtTimer;
        /// <summary>
        /// Demo-mode end time in DateTime ticks, set by doWdtFunc; WdtRemainderSec is the last
        /// remaining-seconds value shown.
        /// </summary>
        private long WdtEndTick;
        private int WdtRemainderSec;

        /// <summary>
        /// DateTime ticks are 100 ns, so 10,000,000 make a second; adding 9,000,000 rounds up
        /// anything past 0.1 s. E.g. 2.5 s (25,000,000) gives 3, and 0.05 s gives 0.
        /// </summary>
        private int TickToSecond(long nTick)
        {
            return (int)((nTick + 9000000) / 10000000);
        }
        /// <summary>
        /// Long multiplication keeps 255 s (2,550,000,000 ticks) from overflowing int.
        /// </summary>
        private long SecondToTick(int nSecond)
        {
            return 10000000L * nSecond;
        }
        /// <summary>
        /// In demo mode derives the seconds left from WdtEndTick and the clock, and can go negative
        /// once the end time has passed; otherwise it returns what FDWdt_GetTimer reports.
        /// </summary>
        private int CalculateWdtRemainderSec()
        {
            if (bOnDevelop)
                return TickToSecond(WdtEndTick - DateTime.Now.Ticks);
            int n;
            FDWdt_GetTimer(out n);
            return n;
        }
        /// <summary>
        /// Sets the bar width and the lit light from WdtRemainderSec and mWdtTimeout, e.g. 100 s
        /// left of 255 gives 478*100/255 = 187 px and segment 300/255 = 1.
        /// </summary>
        void WdtShowProgress()
        {
            int nBarW = WdtBarWidth * WdtRemainderSec / mWdtTimeout;
            lblBar.Width = nBarW;

            int nSegmentSec = 3 * WdtRemainderSec / mWdtTimeout;
            // A segment outside 0..2 returns early, before the light and seconds label are
            // touched; that includes a full countdown (3*255/255 = 3), which is why doWdtFunc sets
            // lblWdtSec itself.
            if (nSegmentSec < 0 || nSegmentSec >= 3)
                return;
            // Only on a change of third does the old light go dark and the new one take its image.
            if (mLastLight != nSegmentSec)
            {
                lblLight[mLastLight].Image = Properties.Resources.light_N;
                mLastLight = nSegmentSec;
                lblLight[mLastLight].Image = imgLight[mLastLight];
            }
            lblWdtSec.Text = WdtRemainderSec.ToString();
        }

        /// <summary>
        /// Paints a gradient band behind the limits and timeout entry and draws the captions,
        /// including the 1..255 s limits that doWdtFunc enforces.
        /// </summary>
        void WdtPanel_Paint(object sender, PaintEventArgs e)
        {
            Control panel = (Control)sender;
            int offsetX = 175;
            Graphics g = e.Graphics;
            Font aFont = BigFont;

            Rectangle aBounds = new Rectangle(3, 210, panel.Width - 6, 105);
            LinearGradientBrush backBrush = new LinearGradientBrush(aBounds, FD_Color.FaceGrayStartColor, FD_Color.FaceGrayEndColor, LinearGradientMode.Vertical);
            g.FillRectangle(backBrush, aBounds);
            backBrush.Dispose();

            PointF textPoint = new PointF(10, 145);
            g.DrawString("Remaining Time:", aFont, Brushes.White, textPoint);
            aFont = PanelFont;
            textPoint.X = 310;
            textPoint.Y = 150;
            g.DrawString("sec", aFont, Brushes.White, textPoint);

            textPoint.X = 50;
            textPoint.Y = 230;
            g.DrawString("Min:  1 sec", aFont, BlueTextBrush, textPoint);
            textPoint.X += offsetX;
            g.DrawString("Max:  255 sec", aFont, BlueTextBrush, textPoint);
            textPoint.X += offsetX;
            g.DrawString("Step:  1 sec", aFont, BlueTextBrush, textPoint);
            textPoint.X = 190;
            textPoint.Y = 275;
            g.DrawString("Timeout:", aFont, BlueTextBrush, textPoint);
            textPoint.X = 370;
            g.DrawString("sec", aFont, BlueTextBrush, textPoint);
        }

        void Refresh_MouseUp(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.icon_5_n;
        }
        void Refresh_MouseDown(object sender, MouseEventArgs e)
        {
            Label aLabel = (Label)sender;
            aLabel.Image = Properties.Resources.icon_5_d;
        }

        /// <summary>
        /// Parses the timeout, rejects values outside 1..WdtMaxSec, resets the countdown to the
        /// full timeout and starts the UI timer. Returns false, after a message, on bad input.
        /// </summary>
        private bool doWdtFunc()
        {
            try
            {
                // Convert.ToInt16 throws on an empty box or a value above 32767; NumEdit_KeyPress
                // and MaxLength 3 limit the text to 0..999.
                int nSec = mWdtTimeout = Convert.ToInt16(edtWdtSec.Text);
                if (nSec <= 0 || nSec > WdtMaxSec)
                {
                    MessageBox.Show("Timeout second over range", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                WdtRemainderSec = nSec;
                lblWdtSec.Text = edtWdtSec.Text;
                // The demo end time is taken from the same mWdtTimeout, so
                // CalculateWdtRemainderSec counts down from the value just shown.
                WdtTimer.Start();
                WdtEndTick = DateTime.Now.Ticks + SecondToTick( mWdtTimeout );
                WdtShowProgress();
                return true;
            }
            catch
            {
                MessageBox.Show("Data is wrong!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Validates and starts the on-screen countdown first; only on success does it swap the
        /// buttons, program the hardware and lock the timeout box.
        /// </summary>
        void WdtStart_Click(object sender, EventArgs e)
        {
            if (!doWdtFunc())
                return;
            lblWdtStart.Visible = false;
            lblWdtStop.Visible = lblRefresh.Visible = true;
            // doWdtFunc has already checked 1..255, so this byte conversion of the same text
            // cannot overflow.
            byte dwTimeout = Convert.ToByte(edtWdtSec.Text, 10);
            if (!bOnDevelop)
            {
                FDWdt_SetTimer(dwTimeout);
                FDWdt_Start();
            }
            edtWdtSec.Enabled = false;
        }

        /// <summary>
        /// Stops the countdown, keeps the last remaining seconds, stops the hardware watchdog and
        /// unlocks the timeout box for editing.
        /// </summary>
        void WdtStop_Click(object sender, EventArgs e)
        {
            lblWdtStart.Visible = true;
            lblWdtStop.Visible = lblRefresh.Visible = false;
            WdtTimer.Stop();
            WdtRemainderSec = CalculateWdtRemainderSec();
            if (!bOnDevelop)
                FDWdt_Stop();
            edtWdtSec.Enabled = true;
        }

        /// <summary>
        /// Restarts the countdown from the full timeout; the box is locked while running, so the
        /// timeout is the one given at Start.
        /// </summary>
        void WdtRefresh_Click(object sender, EventArgs e)
        {
            if (!doWdtFunc())
                return;
            if (!bOnDevelop)
                FDWdt_Refresh();
        }

        /// <summary>
        /// Lets through only control keys and digits, so with MaxLength 3 the box holds 0..999
        /// before range checking.
        /// </summary>
        void NumEdit_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.KeyChar = Char.ToUpper(e.KeyChar);
            e.Handled = !char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar);
        }

        /// <summary>
        /// Polls the remaining time every 500 ms and stops polling once it reaches 0 or below,
        /// still drawing that final state.
        /// </summary>
        void WdtTimerHandler(Object myObject, EventArgs myEventArgs)
        {
            WdtRemainderSec = CalculateWdtRemainderSec();
            if ( WdtRemainderSec <= 0 )
                WdtTimer.Enabled = false;
            WdtShowProgress();
        }

        /// <summary>
        /// Places Start (203, 342), Stop (113, 342) and Refresh (289, 342), three lights, the bar,
        /// the readout and the timeout box, and creates the 500 ms countdown timer in a stopped
        /// state.
        /// </summary>
        private void InitWdtPanel(Control aControl)
        {
            Point location = new Point(203, 342);
            Size size = new Size(146, 58);
            Label aLabel = lblWdtStart = new Label();
            aLabel.AutoSize = false;
            CreateStartMouseEvent(aLabel);
            aLabel.Click += new EventHandler(WdtStart_Click);
            aLabel.DoubleClick += new EventHandler(WdtStart_Click);
            aLabel.Location = location;
            aLabel.Size = size;
            aLabel.TextAlign = ContentAlignment.MiddleCenter;
            aControl.Controls.Add(aLabel);

            location.X = 113;
            aLabel = lblWdtStop = new Label();
            aLabel.AutoSize = false;
            aLabel.Visible = false;
            CreateStopMouseEvent(aLabel);
            aLabel.Click += new EventHandler(WdtStop_Click);
            aLabel.DoubleClick += new EventHandler(WdtStop_Click);
            aLabel.Location = location;
            aLabel.Size = size;
            aLabel.TextAlign = ContentAlignment.MiddleCenter;
            aControl.Controls.Add(aLabel);

            location.X = 289;
            aLabel = lblRefresh = new Label();
            aLabel.Visible = false;
            aLabel.AutoSize = false;
            aLabel.Image = Properties.Resources.icon_5_n;
            aLabel.MouseDown += new MouseEventHandler(Refresh_MouseDown);
            aLabel.MouseUp += new MouseEventHandler(Refresh_MouseUp);
            aLabel.Click += new EventHandler(WdtRefresh_Click);
            aLabel.DoubleClick += new EventHandler(WdtRefresh_Click);
            aLabel.Location = location;
            aLabel.Size = size;
            aLabel.Text = "Refresh";
            aLabel.TextAlign = ContentAlignment.MiddleCenter;
            aControl.Controls.Add(aLabel);

            // Lights are 140 px wide and 20 px apart, so they start at x 40, 200 and 360.
            location = new Point(40, 5);
            size = new Size(140, 140);
            for (int i = 0; i < 3; ++i)
            {
                aLabel = lblLight[i] = new Label();
                aLabel.AutoSize = false;
                aLabel.Image = Properties.Resources.light_N;
                aLabel.Location = location;
                location.X += size.Width + 20;
                aLabel.Size = size;
                aControl.Controls.Add(aLabel);
            }

            location = new Point(10, 183);
            size = new Size(WdtBarWidth, 16);
            aLabel = lblBar = new Label();
            aLabel.AutoSize = false;
            aLabel.BackColor = Color.Transparent;
            aLabel.Image = Properties.Resources.bar;
            aLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            aLabel.Location = location;
            aLabel.Size = size;
            aControl.Controls.Add(aLabel);

            location = new Point(240, 133);
            size = new Size(70, 50);
            aLabel = lblWdtSec = new Label();
            aLabel.Font = new Font("Arial Black", 18.0F, FontStyle.Regular, GraphicsUnit.Point);
            aLabel.AutoSize = false;
            aLabel.Location = location;
            aLabel.Size = size;
            aLabel.BackColor = Color.Transparent;
            aLabel.ForeColor = Color.White;
            aLabel.Text = "255";
            aLabel.TextAlign = ContentAlignment.MiddleCenter;
            aControl.Controls.Add(aLabel);

            location = new Point(280, 275);
            size = new Size(80, 10);
            TextBox aEdit = edtWdtSec = new TextBox();
            aEdit.Font = new Font("Arial", 11.0F, FontStyle.Regular, GraphicsUnit.Point);
            aEdit.Text = "255";
            aEdit.MaxLength = 3;
            aEdit.Location = location;
            aEdit.Size = size;
            aEdit.KeyPress += new KeyPressEventHandler(NumEdit_KeyPress);
            aControl.Controls.Add(aEdit);

            aControl.Paint += new PaintEventHandler(WdtPanel_Paint);

            // Created disabled; doWdtFunc starts it, and WdtStop_Click or WdtTimerHandler stops
            // it.
            WdtTimer = new System.Windows.Forms.Timer();
            WdtTimer.Interval = 500;
            WdtTimer.Enabled = false;
            WdtTimer.Tick += new EventHandler(WdtTimerHandler);
        }

        /// <summary>
        /// Draws the heading on the page panel, in the 32 px strip above the inner pnlInfo.
        /// </summary>
        void PnlInfo1_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Font aFont = BigFont;
            PointF textPoint = new PointF(220, 1);
            g.DrawString("INFORMATION", aFont, Brushes.Black, textPoint);
        }
        /// <summary>
        /// Draws the logo resource near the bottom of the inner info panel.
        /// </summary>
        void PnlInfo2_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Image aImage = Properties.Resources.via_logo;
            g.DrawImage(aImage, new Point(223, 343));
        }

        void InitInfoPanel(Control aControl)
        {
            aControl.Paint += new PaintEventHandler(PnlInfo1_Paint);
            Point location = new Point(0, 32);
            Size size = new Size(548, 425);
            Panel pnlInfo = new Panel();
            aControl.Controls.Add(pnlInfo);
            pnlInfo.Location = location;
            pnlInfo.Size = size;
            pnlInfo.BackColor = FD_Color.FaceBlueColor;
            pnlInfo.Paint += new PaintEventHandler(PnlInfo2_Paint);

            Label aLabel;
            Point mssgLocation = new Point(1, 150);
            Size mssgSize = new Size(547, 38);
            aLabel = new Label();
            aLabel.BackColor = Color.Transparent;
            aLabel.ForeColor = Color.White;
            aLabel.AutoSize = false;
            aLabel.Location = mssgLocation;
            aLabel.Size = mssgSize;
            // The version comes from the running assembly's metadata.
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            aLabel.Text = "FliteDeck Master Version: " + myAssembly.GetName().Version.ToString();
            aLabel.TextAlign = ContentAlignment.MiddleCenter;
            pnlInfo.Controls.Add(aLabel);
            mssgLocation.Y += 40;

            aLabel = new Label();
            aLabel.BackColor = Color.Transparent;
            aLabel.ForeColor = Color.White;
            aLabel.AutoSize = false;
            aLabel.Location = mssgLocation;
            aLabel.Size = mssgSize;
            // Chooses between two fixed OS names from mOsIsWin32.
            string strOs = mOsIsWin32 ? "Windows XP" : "Ubuntu";
            aLabel.Text = "Support OS: " + strOs;
            aLabel.TextAlign = ContentAlignment.MiddleCenter;
            pnlInfo.Controls.Add(aLabel);
            mssgLocation.Y += 40;

            aLabel = new Label();
            aLabel.ForeColor = Color.White;
            aLabel.BackColor = Color.Transparent;
            aLabel.AutoSize = false;
            aLabel.Location = mssgLocation;
            aLabel.Size = mssgSize;
            aLabel.Text = Properties.Resources.strReleaseDate;
            aLabel.TextAlign = ContentAlignment.MiddleCenter;
            pnlInfo.Controls.Add(aLabel);
            mssgLocation.Y += 70;

            aLabel = new Label();
            aLabel.ForeColor = Color.White;
            aLabel.BackColor = Color.Transparent;
            aLabel.AutoSize = false;
            aLabel.Location = mssgLocation;
            aLabel.Size = mssgSize;
            aLabel.Text = Properties.Resources.strViaCopyright;
            aLabel.TextAlign = ContentAlignment.MiddleCenter;
            pnlInfo.Controls.Add(aLabel);
        }

        /// <summary>
        /// Row captions and read-only value boxes for the seven voltage rows; rows are indexed by
        /// display order, not by driver bit.
        /// </summary>
        private String[] strVoltageTitle;
        TextBox[] edtVoltageValues;

        /// <summary>
        /// One caption and one read-only box per voltage, 50 px apart from y 40; each box says "Not
        /// support" until the first successful poll.
        /// </summary>
        private void InitVoltagePanel(Control aControl)
        {
            strVoltageTitle = new String[7] { "+12V", "-12V", "VSB", "+5V", "+3.3V", "VBAT", "VCore" };
            edtVoltageValues = new TextBox[strVoltageTitle.Length];
            Point labelLocation = new Point(50, 40);
            Point editLocation = new Point(labelLocation.X + 170, labelLocation.Y);
            Size labelSize = new Size(146, 38);
            Size editSize = new Size(180, 38);

            for (int i = 0; i < strVoltageTitle.Length; ++i)
            {
                Label aLabel = new Label();
                aLabel.AutoSize = false;
                aLabel.Location = labelLocation;
                aLabel.Size = labelSize;
                aLabel.ForeColor = Color.White;
                aLabel.TextAlign = ContentAlignment.MiddleRight;
                aLabel.Text = strVoltageTitle[i];
                aControl.Controls.Add(aLabel);

                TextBox aEdit = edtVoltageValues[i] = new TextBox();
                aEdit.Location = editLocation;
                aEdit.Size = editSize;
                aEdit.ReadOnly = true;
                aEdit.BackColor = Color.LightYellow;
                aEdit.Text = "Not support";
                aControl.Controls.Add(aEdit);

                labelLocation.Y += 50;
                editLocation.Y = labelLocation.Y;
            }
        }

        /// <summary>
        /// Shows a voltage row from the driver code: "N/A" for FD_E_FUNC_NOT_SUPPORT, the value for
        /// FD_S_OK, and a hardware hint for any other code.
        /// </summary>
        void ShowVoltage(int nIndex, int nErr, double aValue)
        {
            switch (nErr)
            {
                case FD_E_FUNC_NOT_SUPPORT:
                    edtVoltageValues[nIndex].Text = "N/A";
                    break;
                case FD_S_OK:
                    // Right-aligned in 12 characters with four decimals, e.g. 12.0345 becomes "
                    // 12.0345 V".
                    edtVoltageValues[nIndex].Text = String.Format("{0,12:f4} V", aValue);
                    break;
                default:
                    edtVoltageValues[nIndex].Text = "Please check H/W.";
                    break;
            }
        }

        /// <summary>
        /// Fills every voltage row, from the driver or, in demo mode, from random values near fixed
        /// levels.
        /// </summary>
        private void SetVoltageInfo()
        {
            double[] aDoubleList = new double[strVoltageTitle.Length];
            // Maps display row i to the driver's voltage bit: row 0 ("+12V") asks for 1 << 5 = 32
            // and row 6 ("VCore") for 1 << 0 = 1. The loops run up to FD_Volt.Max over this
            // seven-entry table.
            int[] voltageOrder = new int[] { 5, 6, 2, 4, 3, 1, 0 };
            if ( bOnDevelop )
            {
                Random rnd = new Random((int)DateTime.Now.Ticks);
                // Demo levels indexed by bit number; each reading is level plus [0, 1), so row 0
                // (bit 5) shows 11.5..12.5 and row 1 (bit 6) shows -12.5..-11.5.
                double[] specList = new double[7] { 0, 2.3, 2.3, 2.3, 4.5, 11.5, -12.5 };
                for (int i = 0; i < FD_Volt.Max; ++i)
                {
                    int j = voltageOrder[i];
                    aDoubleList[j] = specList[j] + rnd.NextDouble();
                    ShowVoltage(i, FD_S_OK, aDoubleList[j]);
                }
                return;
            }
            int nErr;
            for (int i = 0; i < FD_Volt.Max; ++i)
            {
                int j = voltageOrder[i];
                // Each value is stored at its bit index j but displayed in row i.
                nErr = FDHwmVoltage_Get((uint)(1 << j), out aDoubleList[j]);
                ShowVoltage(i, nErr, aDoubleList[j]);
            }
        }

        /// <summary>
        /// Captions and read-only boxes for the four fan and temperature rows.
        /// </summary>
        private String[] strFanTemperatureTitle;
        TextBox[] edtFanTemperatureValues;

        /// <summary>
        /// Four rows 70 px apart from y 70; the boxes say "Not support" until polled.
        /// </summary>
        private void InitFanTemperaturePanel(Control aControl)
        {
            strFanTemperatureTitle = new String[4] { "CPU Fan Speed", "System Fan Speed", "CPU Temperature", "System Temperature" };
            edtFanTemperatureValues = new TextBox[strFanTemperatureTitle.Length];
            Point labelLocation = new Point(50, 70);
            Point editLocation = new Point(labelLocation.X + 210, labelLocation.Y);
            Size labelSize = new Size(200, 38);
            Size editSize = new Size(180, 38);

            for (int i = 0; i < strFanTemperatureTitle.Length; ++i)
            {
                Label aLabel = new Label();
                aLabel.AutoSize = false;
                aLabel.Location = labelLocation;
                aLabel.Size = labelSize;
                aLabel.ForeColor = Color.White;
                aLabel.TextAlign = ContentAlignment.MiddleRight;
                aLabel.Text = strFanTemperatureTitle[i];
                aControl.Controls.Add(aLabel);

                TextBox aEdit = edtFanTemperatureValues[i] = new TextBox();
                aEdit.Location = editLocation;
                aEdit.Size = editSize;
                aEdit.ReadOnly = true;
                aEdit.BackColor = Color.LightYellow;
                aEdit.Text = "Not support";
                aControl.Controls.Add(aEdit);

                labelLocation.Y += 70;
                editLocation.Y = labelLocation.Y;
            }
        }

        /// <summary>
        /// Picks the text from the driver code like ShowVoltage; rows 0 and 1 are fan speeds and
        /// rows 2 and 3 are temperatures.
        /// </summary>
        void ShowFanTemperature(int nIndex, int nErr, double aValue)
        {
            switch (nErr)
            {
                case FD_E_FUNC_NOT_SUPPORT:
                    edtFanTemperatureValues[nIndex].Text = "N/A";
                    break;
                case FD_S_OK:
                    // Fan speeds print the raw number plus " RPM"; temperatures print two decimals
                    // right-aligned in 6, e.g. 57.123 becomes " 57.12 °C".
                    edtFanTemperatureValues[nIndex].Text = (nIndex < 2) ? (aValue.ToString() + " RPM") : String.Format("{0, 6:f2} °C", aValue);
                    break;
                default:
                    edtFanTemperatureValues[nIndex].Text = "Please check H/W.";
                    break;
            }
        }

        /// <summary>
        /// Reads the two fan speeds and two temperatures and shows each with its own result code,
        /// so one failing sensor does not hide the others.
        /// </summary>
        private void SetFanTempInfo()
        {
            uint cpuFanSpeed = 0; uint systemFanSpeed = 0;
            double cpuTemperature = 0; double systemTemperature = 0;
            if ( bOnDevelop )
            {
                // Demo ranges: CPU fan 4523..4978, system fan 2123..2578, CPU 57..67 °C, system
                // 37..42 °C.
                Random rnd = new Random((int)DateTime.Now.Ticks);
                cpuFanSpeed = (uint)(4523 + rnd.Next(456));
                ShowFanTemperature(0, FD_S_OK, cpuFanSpeed);
                systemFanSpeed = (uint)(2123 + rnd.Next(456));
                ShowFanTemperature(1, FD_S_OK, systemFanSpeed);
                cpuTemperature = 57 + 10 * rnd.NextDouble();
                ShowFanTemperature(2, FD_S_OK, cpuTemperature);
                systemTemperature = 37 + 5 * rnd.NextDouble();
                ShowFanTemperature(3, FD_S_OK, systemTemperature);
                return;
            }
            int nErr = FDHwmCpu_GetFanSpeed(out cpuFanSpeed);
            ShowFanTemperature(0, nErr, cpuFanSpeed);
            nErr = FDHwmSystem_GetFanSpeed(out systemFanSpeed);
            ShowFanTemperature(1, nErr, systemFanSpeed);
            nErr = FDHwmCpu_GetTemperature(out cpuTemperature);
            ShowFanTemperature(2, nErr, cpuTemperature);
            nErr = FDHwmSystem_GetTemperature(out systemTemperature);
            ShowFanTemperature(3, nErr, systemTemperature);
        }

        /// <summary>
        /// Read-only boxes for the six CPU fields and the four memory fields, filled by
        /// SetCpuMemInfo.
        /// </summary>
        private String[] strCpuTitle;
        TextBox[] edtCpuValues;

        private String[] strMemTitle;
        TextBox[] edtMemValues;

        /// <summary>
        /// Builds a CPU group and a Memory group; the CPU rows are laid out six deep and then
        /// rearranged so Family and Stepping sit beside Speed and Model.
        /// </summary>
        private void InitCpuMemPanel(Control aControl)
        {
            Size labelSize = new Size(100, 30);
            Size editSize = new Size(345, 38);
            Point labelLocation = new Point(20, 30);
            Point editLocation = new Point(labelLocation.X + labelSize.Width + 5, labelLocation.Y);
            Label aLabel;
            TextBox aEdit;
            strCpuTitle = new String[6] { "Name", "Package", "Speed", "Model", "Family", "Stepping" };
            edtCpuValues = new TextBox[strCpuTitle.Length];
            Label[] lblCpuValues = new Label[strCpuTitle.Length];

            GroupBox grpBox = new GroupBox();
            grpBox.Location = new Point(10, 10);
            grpBox.Size = new Size(526, 200);
            grpBox.ForeColor = Color.White;
            grpBox.Text = "CPU";
            aControl.Controls.Add(grpBox);

            for (int i = 0; i < strCpuTitle.Length; ++i)
            {
                lblCpuValues[i] = aLabel = new Label();
                aLabel.AutoSize = false;
                aLabel.Location = labelLocation;
                aLabel.Size = labelSize;
                aLabel.ForeColor = Color.White;
                aLabel.TextAlign = ContentAlignment.MiddleRight;
                aLabel.Text = strCpuTitle[i];
                grpBox.Controls.Add(aLabel);

                edtCpuValues[i] = aEdit = new TextBox();
                aEdit.Location = editLocation;
                aEdit.Size = editSize;
                aEdit.ReadOnly = true;
                aEdit.BackColor = Color.LightYellow;
                grpBox.Controls.Add(aEdit);

                labelLocation.Y += 40;
                editLocation.Y = labelLocation.Y;
            }
            // Rows sit at y 30, 70, 110, 150, ...; Speed (row y 110) and Model (y 150) boxes
            // shrink to 100 px from x 125, and the Family and Stepping captions move to x 285 on
            // those rows with their 80 px boxes at x 390.
            edtCpuValues[2].Width = edtCpuValues[3].Width = 100;
            lblCpuValues[4].Location = new Point(edtCpuValues[2].Left + 160, edtCpuValues[2].Top);
            lblCpuValues[5].Location = new Point(edtCpuValues[3].Left + 160, edtCpuValues[3].Top);
            edtCpuValues[4].Location = new Point(lblCpuValues[4].Right + 5, edtCpuValues[2].Top);
            edtCpuValues[5].Location = new Point(lblCpuValues[5].Right + 5, edtCpuValues[3].Top);
            edtCpuValues[4].Width = edtCpuValues[5].Width = 80;
            // "MHz" unit label just right of the shortened Speed box, at x 230.
            aLabel = new Label();
            aLabel.AutoSize = false;
            aLabel.Location = new Point(edtCpuValues[2].Right + 5, lblCpuValues[2].Top);
            aLabel.Size = new Size(lblCpuValues[0].Width, lblCpuValues[0].Height);
            aLabel.ForeColor = Color.White;
            aLabel.Text = "MHz";
            grpBox.Controls.Add(aLabel);

            // Memory rows use a wider caption column (250 px from x 70) with the values at x 325.
            strMemTitle = new String[4] { "Physical Memory",
                                        "Available Physical Memory",
                                        "Virtual Memory",
                                        "Available Virtual Memory"
                                    };
            edtMemValues = new TextBox[strMemTitle.Length];

            grpBox = new GroupBox();
            grpBox.Location = new Point(10, 220);
            grpBox.Size = new Size(526, 192);
            grpBox.Text = "Memory";
            grpBox.ForeColor = Color.White;
            aControl.Controls.Add(grpBox);

            labelLocation = new Point(70, 30);
            labelSize = new Size(250, 30);
            editLocation = new Point(labelLocation.X + labelSize.Width + 5, labelLocation.Y);
            editSize = new Size(146, 38);

            for (int i = 0; i < strMemTitle.Length; ++i)
            {
                aLabel = new Label();
                aLabel.AutoSize = false;
                aLabel.Location = labelLocation;
                aLabel.Size = labelSize;
                aLabel.ForeColor = Color.White;
                aLabel.TextAlign = ContentAlignment.MiddleRight;
                aLabel.Text = strMemTitle[i];
                grpBox.Controls.Add(aLabel);

                edtMemValues[i] = aEdit = new TextBox();
                aEdit.Location = editLocation;
                aEdit.Size = editSize;
                aEdit.ReadOnly = true;
                aEdit.BackColor = Color.LightYellow;
                grpBox.Controls.Add(aEdit);

                labelLocation.Y += 40;
                editLocation.Y = labelLocation.Y;
            }
        }

        /// <summary>
        /// Fills the CPU and memory boxes from the driver, or from fixed demo values with random
        /// available memory.
        /// </summary>
        void SetCpuMemInfo()
        {
            TFDCpuInfo cpuInfo = new TFDCpuInfo(0);
            TFDMemInfo aMemInfo = new TFDMemInfo();

            if ( bOnDevelop )
            {
                Random rnd = new Random((int)DateTime.Now.Ticks);
                // Zero-terminated demo byte strings copied into the fixed-size name and package
                // buffers.
                byte[] demoName = new byte[] { 86, 73, 65, 32, 67, 55, 45, 68, 0 };
                byte[] demoPackage = new byte[] { 110, 97, 110, 111, 66, 71, 65, 50, 0 };
                for (int i = 0; i < demoName.Length; i++)
                    cpuInfo._Name[i] = demoName[i];
                for (int i = 0; i < demoPackage.Length; i++)
                    cpuInfo._Package[i] = demoPackage[i];
                cpuInfo.Speed = 1500;
                cpuInfo.Model = 13;
                cpuInfo.Family = 6;
                cpuInfo.Stepping = 15;

                aMemInfo.TotalPhysical = 2097152;
                // Available memory in demo mode is the total minus up to 455 KB in 1 KB steps.
                aMemInfo.AvailablePhysical = (uint)(2097152 - 1024 * rnd.Next(456));
                aMemInfo.TotalVirtual = 10485760;
                aMemInfo.AvailableVirtual = (uint)(10485760 - 1024 * rnd.Next(456));
            }
            else
            {
                FDCpu_GetInfo(ref cpuInfo);
                FDMem_GetInfo( ref aMemInfo);
            }

            // Name trims after the first zero byte; Speed is shown with no decimals, Model and
            // Stepping in hex (13 gives "D", 15 gives "F") and Family in decimal.
            edtCpuValues[0].Text = cpuInfo.Name;
            edtCpuValues[1].Text = cpuInfo.Package;
            edtCpuValues[2].Text = cpuInfo.Speed.ToString("f0");
            edtCpuValues[3].Text = cpuInfo.Model.ToString("X");
            edtCpuValues[4].Text = cpuInfo.Family.ToString();
            edtCpuValues[5].Text = cpuInfo.Stepping.ToString("X");

            // Amounts are printed with group separators, right-aligned in 12, e.g. 2097152 becomes
            // "   2,097,152 KB"; the separator follows the current culture.
            edtMemValues[0].Text = String.Format("{0,12:0,0} KB", aMemInfo.TotalPhysical);
            edtMemValues[1].Text = String.Format("{0,12:0,0} KB", aMemInfo.AvailablePhysical);
            edtMemValues[2].Text = String.Format("{0,12:0,0} KB", aMemInfo.TotalVirtual);
            edtMemValues[3].Text = String.Format("{0,12:0,0} KB", aMemInfo.AvailableVirtual);
        }

        /// <summary>
        /// Disk-space list, refilled each time its page becomes visible.
        /// </summary>
        private ListView lViewHddInfo;

        /// <summary>
        /// Fills the page with a details-view list of four equal columns and refreshes it whenever
        /// the page turns visible.
        /// </summary>
        void InitHddInfoPanel(Control aControl)
        {
            lViewHddInfo = new ListView();
            lViewHddInfo.Location = new Point(8, 8);
            lViewHddInfo.Size = new Size(aControl.Width - 16, aControl.Height - 16);
            lViewHddInfo.View = View.Details;
            lViewHddInfo.GridLines = true;
            lViewHddInfo.FullRowSelect = true;
            lViewHddInfo.Font = listFont;
            aControl.Controls.Add(lViewHddInfo);

            string[] titles = new string[] { "Disk", "Size", "Available Size", "File System" };
            for (int i = 0; i < titles.Length; ++i)
                lViewHddInfo.Columns.Add(titles[i], lViewHddInfo.Width / 4 - 1);

            aControl.VisibleChanged += new EventHandler(lViewHddInfo_VisibleChanged);
        }

        /// <summary>
        /// Reloads the disk list from the driver, or from two random demo drives; sizes are shown
        /// with an " MB" suffix.
        /// </summary>
        void SetHddInfo()
        {
            int nCount = 0;
            TFDHddInfo[] aInfo;
            if ( bOnDevelop )
            {
                nCount = 2;
                aInfo = new TFDHddInfo[nCount];
                Random rnd = new Random( (int)DateTime.Now.Ticks );
                int[] fs = { FD_FileSystem.FAT32, FD_FileSystem.FAT };
                byte [][]demoNames = new byte[nCount][];
                demoNames[0] = new byte [] { 67, 58, 32, 83, 121, 115, 0 };
                demoNames[1] = new byte [] { 68, 58, 32, 68, 65, 84, 65, 0 };
                for (int i = 0; i < aInfo.Length; ++i)
                {
                    aInfo[i] = new TFDHddInfo(0);
                    UInt32 total = (uint)(rnd.Next(20) * 10000);
                    aInfo[i].TotalSpace = total;
                    // total is a UInt32 and the subtrahend an int, so the difference is a long and
                    // Math.Max clamps it at 0, e.g. total 10000 minus 59500 gives 0.
                    aInfo[i].AvailableSpace = (uint)Math.Max(0, total - rnd.Next(120) * 500);
                    aInfo[i].FileSystem = fs[i];
                    for (int j = 0; j < demoNames[i].Length; j++)
                        aInfo[i]._Name[j] = demoNames[i][j];
                }
            }
            else
            {
                // The array is sized from the reported count before FDHddInfo_GetInfo fills it in
                // place.
                FDHddInfo_GetCount(out nCount);
                aInfo = new TFDHddInfo[nCount];
                FDHddInfo_GetInfo(aInfo, nCount);
            }

            // The list is cleared first, so each refresh replaces the rows instead of appending.
            lViewHddInfo.Items.Clear();
            for (int i = 0; i < aInfo.Length; ++i)
            {
                ListViewItem anItem = new ListViewItem(aInfo[i].Name);
                anItem.SubItems.Add(aInfo[i].TotalSpace.ToString() + " MB");
                anItem.SubItems.Add(aInfo[i].AvailableSpace.ToString() + " MB");
                anItem.SubItems.Add(FD_FileSystem.ToString(aInfo[i].FileSystem));
                lViewHddInfo.Items.Add(anItem);
            }
        }

        /// <summary>
        /// Refreshes only when the page becomes visible, not when it is hidden.
        /// </summary>
        void lViewHddInfo_VisibleChanged(object sender, EventArgs e)
        {
            Control aControl = (Control)sender;
            if (aControl.Visible)
                SetHddInfo();
        }

        /// <summary>
        /// diskCount is set by SetSmartInfo and drives its list loop; listviewDrive lists the disks
        /// and listviewSmart shows the attributes of the selected one.
        /// </summary>
        private UInt32 diskCount;
        private ListView listviewDrive;
        private ListView listviewSmart;

        /// <summary>
        /// Builds the 80 px drive list at the top of the page; selecting a row loads that disk's
        /// attributes.
        /// </summary>
        void InitDriveInfo(Control aControl)
        {
            ListView aListView = listviewDrive = new ListView();
            aListView.Location = new Point(8, 8);
            aListView.Size = new Size(aControl.Width - 16, 80);
            aListView.View = View.Details;
            aListView.Font = listFont;
            aListView.GridLines = true;
            aListView.FullRowSelect = true;
            aListView.MultiSelect = false;
            aListView.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(DiskInfo_ItemSelectionChanged);
            aControl.Controls.Add(aListView);
            string[] titles = new string[] { "Drive", "Serial", "Size" };
            // A width of -2 asks ListView to size the last column to the remaining width.
            int[] widths = new int[] { 250,
                                        150,
                                        -2};
            for (int i = 0; i < titles.Length; ++i)
                aListView.Columns.Add(titles[i], widths[i]);
        }

        /// <summary>
        /// Placed 8 px below the drive list and stretched to the page bottom, so InitDriveInfo must
        /// run first.
        /// </summary>
        void InitSmartInfo(Control aControl)
        {
            ListView aListView = listviewSmart = new ListView();
            aListView.Location = new Point(8, listviewDrive.Bottom + 8);
            aListView.Size = new Size(aControl.Width - 16, aControl.Height - aListView.Top - 10);
            aListView.View = View.Details;
            aListView.Font = listFont;
            aListView.GridLines = true;
            aListView.FullRowSelect = true;
            aListView.MultiSelect = false;
            aControl.Controls.Add(aListView);
            string[] titles = new string[] { "ID", "Name", "Value", "Threshold", "Worst" };
            int[] widths = new int[] { 40, 250, 70, 100, -2 };
            for (int i = 0; i < titles.Length; ++i)
                aListView.Columns.Add(titles[i], widths[i]);
        }

        /// <summary>
        /// Builds both lists and refreshes the drive list each time the page becomes visible.
        /// </summary>
        void InitSmartPanel(Control aControl)
        {
            InitDriveInfo(aControl);
            InitSmartInfo(aControl);
            aControl.VisibleChanged += new EventHandler(Smart_VisibleChanged);
        }

        /// <summary>
        /// Maps a S.M.A.R.T. attribute id to a display name; ids not listed, e.g. 0x0E or 0xE5,
        /// fall to "Unknown Attribute", and some names appear under two ids.
        /// </summary>
        private string SmartIdToString(int nId)
        {
            string str;
            switch (nId)
            {
                case 0x01:
                    str = "Raw Read Error Rate";
                    break;
                case 0x02:
                    str = "Throughput Performance";
                    break;
                case 0x03:
                    str = "Spin Up Time";
                    break;
                case 0x04:
                    str = "Start/Stop Count";
                    break;
                case 0x05:
                    str = "Reallocated Sector Count";
                    break;
                case 0x06:
                    str = "Read Channel Margin";
                    break;
                case 0x07:
                    str = "Seek Error Rate";
                    break;
                case 0x08:
                    str = "Seek Time Performance";
                    break;
                case 0x09:
                    str = "Power On Hours";
                    break;
                case 0x0A:
                    str = "Spin Retry Count";
                    break;
                case 0x0B:
                    str = "Calibration Retry Count";
                    break;
                case 0x0C:
                    str = "Power Cycle Count";
                    break;
                case 0x0D:
                    str = "Read Soft Error Rate";
                    break;

                case 0xbf:
                    str = "G-Sense Error Rate";
                    break;
                case 0xc0:
                    str = "Power-Off Retract Count";
                    break;
                case 0xc1:
                    str = "Load Cycle Count";
                    break;
                case 0xc2:
                    str = "Temperature Celsius";
                    break;
                case 0xc3:
                    str = "Hardware ECC Recovered";
                    break;
                case 0xc4:
                    str = "Reallocated Event Count";
                    break;
                case 0xc5:
                    str = "Current Pending Sector";
                    break;
                case 0xc6:
                    str = "Offline Uncorrectable";
                    break;
                case 0xc7:
                    str = "UDMA CRC Error Count";
                    break;
                case 0xc8:
                    str = "Multi Zone Error Rate";
                    break;
                case 0xc9:
                    str = "Soft Read Error Rate";
                    break;
                case 0xca:
                    str = "TA Increase Count";
                    break;
                case 0xcb:
                    str = "Run Out Cancel";
                    break;
                case 0xcc:
                    str = "Shock Count Write Opern";
                    break;
                case 0xcd:
                    str = "Shock Rate Write Opern";
                    break;
                case 0xce:
                    str = "Flying Height";
                    break;
                case 0xcf:
                    str = "Spin High Current";
                    break;
                case 0xd0:
                    str = "Spin Buzz";
                    break;
                case 0xd1:
                    str = "Offline Seek Performnce";
                    break;

                case 0xDC:
                    str = "Disk Shift";
                    break;
                case 0xDD:
                    str = "G-Sense Error Rate";
                    break;
                case 0xDE:
                    str = "Loaded Hours";
                    break;
                case 0xDF:
                    str = "Load Retry Count";
                    break;
                case 0xE0:
                    str = "Load Friction";
                    break;
                case 0xE1:
                    str = "Load Cycle Count";
                    break;
                case 0xE2:
                    str = "Load-in Time";
                    break;
                case 0xE3:
                    str = "Torque amplification count";
                    break;
                case 0xE4:
                    str = "Power-off Retract Count";
                    break;

                case 0xE6:
                    str = "Head Amplitude";
                    break;
                case 0xE7:
                    str = "Temperature Celsius";
                    break;

                case 0xF0:
                    str = "Head Flying Hours";
                    break;

                case 0xFA:
                    str = "Read Error Retry Rate";
                    break;

                default:
                    str = "Unknown Attribute";
                    break;
            }
            return str;
        }

        /// <summary>
        /// Turns each attribute record into one row of five strings in column order: id as two hex
        /// digits, name, value, threshold and worst; RawValue is not shown.
        /// </summary>
        private StringCollection[] SmartInfoToStrList(TFDSmartInfo[] aSmartInfo)
        {
            StringCollection[] ret = new StringCollection[ aSmartInfo.Length ];
            for (int i = 0; i < aSmartInfo.Length; ++i)
            {
                ret[i] = new StringCollection();
                ret[i].Add(aSmartInfo[i].AttributeID.ToString("X2"));
                ret[i].Add(SmartIdToString(aSmartInfo[i].AttributeID));
                ret[i].Add(aSmartInfo[i].AttributeValue.ToString());
                ret[i].Add(aSmartInfo[i].Threshold.ToString());
                ret[i].Add(aSmartInfo[i].WorstValue.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Opens the disk, copies its attribute records out of an unmanaged buffer and converts
        /// them to rows; returns null when the handle comes back 0.
        /// </summary>
        private StringCollection[] SetSmartItem(uint nHddIndex)
        {
            UInt32 hHdd;
            FDHdd_Initialize(nHddIndex, out hHdd);
            int nNum = 0;
            StringCollection[] ret = null;
            // A zero handle means the disk could not be opened, so the attribute calls are skipped
            // and null reaches ShowSmartItem.
            if (hHdd != 0)
            {
                FDHdd_GetSmartAttrCount(hHdd, out nNum);
                int nAttrSize = Marshal.SizeOf(typeof(TFDSmartInfo));
                IntPtr pBuff = Marshal.AllocCoTaskMem( nAttrSize * nNum );
                FDHdd_GetSmartInfo(hHdd, pBuff, nNum);
                TFDSmartInfo[] aSmartInfo = new TFDSmartInfo[nNum];
                // Records are read at a 12-byte stride, the span of TFDSmartInfo's explicit layout
                // (RawValue at offset 4 plus 8 bytes).
                for ( int i = 0; i < nNum; ++i )
                    aSmartInfo[ i ] = ( TFDSmartInfo )Marshal.PtrToStructure( ( IntPtr )( ( Int64 )pBuff + i * 12 ),
                                                            typeof ( TFDSmartInfo ) );
                ret = SmartInfoToStrList( aSmartInfo );
                // The buffer is freed only after PtrToStructure has copied every record into
                // managed structs.
                Marshal.FreeCoTaskMem(pBuff);
            }
            // Releases the disk handle in both branches.
            FDHdd_Uninitialize(out hHdd);
            return ret;
        }

        /// <summary>
        /// Builds five random attribute rows; ids are 2*(1+i)+index, so disk 0 gets 2, 4, 6, 8, 10
        /// and disk 1 gets 3, 5, 7, 9, 11.
        /// </summary>
        private StringCollection[] SetPseudoSmartItem(uint nHddIndex)
        {
            Random rnd = new Random();
            int nNum = 5;
            TFDSmartInfo[] aSmartInfo = new TFDSmartInfo[nNum];
            for (int i = 0; i < nNum; ++i)
            {
                aSmartInfo[i] = new TFDSmartInfo();
                aSmartInfo[i].AttributeID = (byte)(2 * (1 + i) + nHddIndex);
                aSmartInfo[i].AttributeValue = (byte)rnd.Next(256);
                aSmartInfo[i].Threshold = (byte)rnd.Next(256);
                aSmartInfo[i].WorstValue = (byte)rnd.Next(256);
                aSmartInfo[i].RawValue = rnd.Next(0x4000);
            }
            return SmartInfoToStrList( aSmartInfo );
        }

        /// <summary>
        /// Replaces the attribute list with the rows for the given disk; if nothing came back, the
        /// list is left empty.
        /// </summary>
        private void ShowSmartItem(uint nHddIndex)
        {
            StringCollection[] aNameList = null; 
            if ( bOnDevelop )
                aNameList = SetPseudoSmartItem(nHddIndex);
            else
                aNameList = SetSmartItem(nHddIndex);
            listviewSmart.Items.Clear();
            if (aNameList == null)
                return;
            for (int i = 0; i < aNameList.Length; ++i)
            {
                StringCollection aSubList = aNameList[i];
                ListViewItem anItem = new ListViewItem(aSubList[0]);
                for (int j = 1; j < aSubList.Count; ++j)
                    anItem.SubItems.Add(aSubList[j]);
                listviewSmart.Items.Add(anItem);
            }
        }

        /// <summary>
        /// Fires for both selection and deselection; only a newly selected row loads attributes,
        /// and its row index doubles as the disk id because SetSmartInfo adds rows in disk order.
        /// </summary>
        void DiskInfo_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (e.IsSelected)
            {
                ShowSmartItem((uint)e.ItemIndex);
            }
        }

        /// <summary>
        /// Refreshes the drive list each time the S.M.A.R.T. page becomes visible.
        /// </summary>
        void Smart_VisibleChanged(object sender, EventArgs e)
        {
            Control aControl = (Control)sender;
            if (aControl.Visible)
                SetSmartInfo();
        }

        /// <summary>
        /// Two fixed demo drives; it also sets diskCount, which SetSmartInfo's list loop depends
        /// on.
        /// </summary>
        StringCollection[] SetPseudoDiskInfo()
        {
            diskCount = 2;
            string[,] item = new string[2, 3] { { "ST3250620A", "HD1782909", "250GB" },
                                                 { "WD400B-00DKA0", "WMAH1010444", "40GB" } };
            StringCollection[] anItemList = new StringCollection[diskCount];
            for (uint i = 0; i < diskCount; i++)
            {
                anItemList[i] = new StringCollection();
                anItemList[i].Add(item[i, 0]);
                anItemList[i].Add(item[i, 1]);
                anItemList[i].Add(item[i, 2]);
            }
            return anItemList;
        }

        /// <summary>
        /// Reloads the drive list with model, serial and size for each disk; on a failed disk count
        /// it returns early and the previous rows stay.
        /// </summary>
        private void SetSmartInfo()
        {
            // One struct, built with its arrays allocated, is reused for every disk in the loop.
            TFDDiskInfo aDiskInfo = new TFDDiskInfo(0);
            StringCollection[] anItemList = null;
            if ( bOnDevelop )
                anItemList = SetPseudoDiskInfo();
            else
            {
                int nErr = FDHdd_GetDiskCount(out diskCount);
                if (nErr != FD_S_OK)
                    return;
                anItemList = new StringCollection[diskCount];
                UInt32 hHdd = 0;
                for (UInt32 i = 0; i < diskCount; i++)
                {
                    FDHdd_Initialize(i, out hHdd);
                    FDHdd_GetDiskInfo(hHdd, ref aDiskInfo);
                    anItemList[i] = new StringCollection();
                    // A disk that cannot be opened still gets a row, with "Unknown" in all three
                    // columns.
                    if (hHdd == 0)
                    {
                        anItemList[i].Add("Unknown");
                        anItemList[i].Add("Unknown");
                        anItemList[i].Add("Unknown");
                    }
                    else
                    {
                        anItemList[i].Add(aDiskInfo.ModelNumber);
                        anItemList[i].Add(aDiskInfo.SerialNumber);
                        anItemList[i].Add(aDiskInfo.DiskSize.ToString() + " MB");
                    }
                    FDHdd_Uninitialize(out hHdd);
                }
            }
            listviewDrive.Items.Clear();
            // Runs to diskCount, which both branches above have just set to the length of
            // anItemList.
            for (int j = 0; j < diskCount; j++)
            {
                StringCollection aSubList = anItemList[j];
                ListViewItem anItem = new ListViewItem(aSubList[0]);
                for (int i = 1; i < aSubList.Count; ++i)
                    anItem.SubItems.Add(aSubList[i]);
                listviewDrive.Items.Add(anItem);
            }
        }

        #region struct define

        /// <summary>
        /// Layout shared with FDGpio_GetInfo: input and output counts followed by two 32-byte
        /// pin-id lists.
        /// </summary>
        private struct TFDGpioInfo
        {
            public byte nGPINum;
            public byte nGPONum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] auGPIList;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] auGPOList;
            /// <summary>
            /// The int argument is ignored; the constructor exists to allocate both arrays at the
            /// 32 bytes the marshaler expects.
            /// </summary>
            public TFDGpioInfo(int i)
            {
                nGPINum = 0; nGPONum = 0;
                auGPIList = new byte[32];
                auGPOList = new byte[32];
            }
        }

        /// <summary>
        /// CPU record filled by FDCpu_GetInfo: fixed 64-byte name and 32-byte package buffers, then
        /// speed and three id bytes.
        /// </summary>
        private struct TFDCpuInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] _Name;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] _Package;

            public double Speed;
            public byte Family;
            public byte Model;
            public byte Stepping;

            public TFDCpuInfo(int i)
            {
                _Name = new byte[64]; _Package = new byte[32]; Speed = 0;
                Family = Model = Stepping = 0;
            }

            /// <summary>
            /// Zeroes every byte after the first zero so stray bytes past the terminator do not
            /// show, then decodes the whole buffer; the trailing zeros stay in the string as NUL
            /// characters.
            /// </summary>
            public String Name
            {
                get
                {
                    bool b_reset = false;
                    for ( int i = 0; i < _Name.Length; ++i )
                    {
                        if ( b_reset && _Name[ i ] != 0 )
                            _Name[ i ] = 0;
                        if ( _Name[ i ] == 0 )
                            b_reset = true;
                    }
                    return System.Text.Encoding.ASCII.GetString( _Name );
                }
            }

            /// <summary>
            /// Decodes all 32 bytes as they are, including anything after the first zero.
            /// </summary>
            public String Package
            {
                get
                {
                    return System.Text.Encoding.ASCII.GetString( _Package );
                }
            }

        }

        /// <summary>
        /// Disk-space record filled by FDHddInfo_GetInfo; FileSystem is an int code that
        /// FD_FileSystem.ToString turns into text.
        /// </summary>
        private struct TFDHddInfo
        {
            public UInt32 TotalSpace;
            public UInt32 AvailableSpace;
            public Int32 FileSystem;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] _Name;

            public TFDHddInfo(int i)
            {
                TotalSpace = AvailableSpace = 0;
                FileSystem = 0;
                _Name = new byte[128];
            }

            /// <summary>
            /// Decodes the full 128-byte buffer, trailing zeros included.
            /// </summary>
            public String Name
            {
                get
                {
                    return System.Text.Encoding.ASCII.GetString(_Name);
                }
            }
        }

        /// <summary>
        /// Per-disk record filled by FDHdd_GetDiskInfo; DiskSize is shown with an " MB" suffix.
        /// </summary>
        private struct TFDDiskInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] _ModelNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] _SerialNumber;
            public UInt32 DiskSize;

            public TFDDiskInfo(int i)
            {
                _ModelNumber = new byte[64]; _SerialNumber = new byte[64];
                DiskSize = 0;
            }

            public String ModelNumber
            {
                get
                {
                    return System.Text.Encoding.ASCII.GetString(_ModelNumber);
                }
            }
            public String SerialNumber
            {
                get
                {
                    return System.Text.Encoding.ASCII.GetString(_SerialNumber);
                }
            }

        }

        /// <summary>
        /// Two-byte record with explicit offsets, matching the array parameter of FDGpio_ConfigIO.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct TFDDevIoParam
        {
            [FieldOffset(0)]
            public byte ucAttr;
            [FieldOffset(1)]
            public byte ucValue;
        }

        /// <summary>
        /// Memory amounts filled by FDMem_GetInfo and shown with a " KB" suffix.
        /// </summary>
        private struct TFDMemInfo
        {
            public uint TotalPhysical;
            public uint AvailablePhysical;
            public uint TotalVirtual;
            public uint AvailableVirtual;
        }

        /// <summary>
        /// One S.M.A.R.T. attribute record with explicit byte offsets, so the managed fields line
        /// up with the native record layout.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct TFDSmartInfo
        {
            [FieldOffset(0)]
            public byte AttributeID;
            [FieldOffset(1)]
            public byte AttributeValue;
            [FieldOffset(2)]
            public byte WorstValue;
            [FieldOffset(3)]
            public byte Threshold;
            /// <summary>
            /// The 8-byte raw value at offset 4 ends the record at byte 12, the stride SetSmartItem
            /// uses between records.
            /// </summary>
            [FieldOffset( 4 )]
            public long RawValue;

        }
        #endregion
    }
}
