/*
 * Hosts a GMap.NET map inside a COM/ActiveX WinForms user control that draws tagged device
 * markers, loads them from a JSON device list and writes marker edits back to that file. Host
 * calls such as AddMarkerByLatLng, LoadJsonData and UpdateMarkerInfo work on two stores that must
 * stay in step: markersOverlay holds what is drawn, and the static m_MarkerDic holds per-tag
 * metadata plus the Initialized flag that the add-marker dialog uses to offer free tags.
 * markersOverlay is created only in Map_Load when the map control loads, so every marker method
 * needs that to have run first. A marker click is raised to the host through MarkerClicked with an
 * op code, while a right click opens a menu whose handlers act on the tag saved in
 * CurrentMarkerTag. An address search turns the service's JSON reply into name/position pairs that
 * the user can pick and pin as markers, and COM registration plus IObjectSafety let a script host
 * create and drive the control.
 */
namespace ObriNix
{
    using System;
    using System.ComponentModel;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;
    using GMap.NET;
    using GMap.NET.WindowsForms;
    using GMap.NET.WindowsForms.Markers;
    using GMap.NET.MapProviders;
    using GMap.NET.WindowsForms.ToolTips;
    using GMap.NET.Projections;
    using System.Security.Permissions;
    using System.Runtime.InteropServices;
    using Newtonsoft.Json;
    
    /// <summary>
    /// ClassInterfaceType.None means COM clients reach this class only through AxGmapActiveXCtrl,
    /// and ComSourceInterfaces makes MouseClick and MarkerClicked connection-point events, so their
    /// names and signatures must match AxGmapActiveXCtrlEvents.
    /// </summary>
    [Guid("71F0DF05-1722-448D-BA72-1D520263ADF6")]      // set the same id in TLB
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(AxGmapActiveXCtrlEvents))]
    public class GMapActiveXCtrl : UserControl, AxGmapActiveXCtrl, IObjectSafety
    {
        // Used to drag a borderless window
        public const int WM_NCLBUTTONDOWN = 0xA1;

        // Used to drag a borderless window
        public const int HT_CAPTION = 0x2;

        // Marker的最大數量限制 
        private const int MAX_MARKER_NUM = 1000;

        // Map providers
        private const int Map_Provider_AMap = 0;
        /// <summary>
        /// These are the integer codes SetMapProvider accepts from the host; Map_Provider_BaiduMap
        /// is matched there but sets no provider.
        /// </summary>
        private const int Map_Provider_GoogleMap = 1;
        private const int Map_Provider_GoogleSatelliteMap = 2;
        private const int Map_Provider_GoogleChinaMap = 3;
        private const int Map_Provider_GoogleChinaSatelliteMap = 4;
        private const int Map_Provider_OpenStreetMap = 5;
        private const int Map_Provider_OpenCycleMap = 6;
        private const int Map_Provider_BingMap = 7;
        private const int Map_Provider_BingSatelliteMap = 8;
        private const int ArcGIS_Imagery_World_2D = 9;
        private const int ArcGIS_World_Topo_Map = 10;
        private const int ArcGIS_World_Street_Map = 11;
        private const int Map_Provider_BaiduMap = 12;

        // Mark結構體    
        public struct MarkerItemInfo
        {
            /// <summary>
            /// MarkerItemInfo is a value type, so a copy read from m_MarkerDic has to be stored
            /// back with m_MarkerDic[tag] = copy; that is why every update here reads, edits and
            /// then reassigns the entry.
            /// </summary>
            public int TagID;               // Tag編號
            public double Lat;              // 緯度
            public double Lng;              // 經度
            public int MarkIcon;            // 上一次使用的圖標，-1：無圖標，0：1色，1：2色，2：3色，3：4色，4：用戶自定義圖標
            public string MarkIconFilePath; // 用戶自定義圖標的文件路徑
            public string TagName;          // Tag標簽
            public string Address;          // 地址信息
            public string Info;             // 上一次使用的信息內容
            public bool Initialized;        // 是否已經被添加到地圖的標記Markers中，或已被刪除

            /// <summary>
            /// Strings start empty rather than null, MarkIcon at 0 and Initialized at false;
            /// AddMarkerByLatLng sets Initialized to true itself when it draws a new marker.
            /// </summary>
            public MarkerItemInfo(int id)
            {
                TagID = id;
                Lat = 0.0;
                Lng = 0.0;
                MarkIcon = 0;
                MarkIconFilePath = string.Empty;
                TagName = string.Empty;
                Address = string.Empty;
                Info = string.Empty;
                Initialized = false;
            }
        }

        /// <summary>
        /// Values 0 to 3 follow the StateCbox order in the add-marker dialog (Blue, Yello, Red,
        /// Green), which is not the order of the integer img codes UpdateMarkerInfo takes;
        /// ChangeIconByMarkerText and ChangeIconByMarkerTag switch on it.
        /// </summary>
        private enum MarkerStateImg
        {
            Blue = 0,
            Yellow = 1,
            Red = 2,
            Green = 3,
        }

        #region MouseClickEvents
        [ComVisible(false)]
        public delegate void ClickEventHandler();

        /// <summary>
        /// op tells the host which action raised the event: -1 for a left click on the marker, 0
        /// for the HMI menu item, 1 for the MQTT Settings menu item.
        /// </summary>
        [ComVisible(false)]
        public delegate void MarkClickEventHandler(int tagId, int op = -1);

        /// <summary>
        /// Raised with no arguments through GMap_MouseClick for each click on the map, so the host
        /// learns that a click happened but gets no position from it.
        /// </summary>
        public event ClickEventHandler MouseClick;
        public event MarkClickEventHandler MarkerClicked;
        #endregion

        #region Private Variables
        /// <summary>
        /// Created in Map_Load; every marker method dereferences it, so none of them can run before
        /// the map control has loaded.
        /// </summary>
        private GMapOverlay markersOverlay;

        // Tools to add a marker, by deafult, the marker is invisable
        private GMapMarkerImage marker;

        // Current tag number during add marker
        private int MarkerTagCounter = 0;

        // S/W is authoised or not
        private bool SoftWareValid = false;

        // Json data file path
        private string JsonDataFile;

        // Client application name getting from the Json Data file
        private string ClientName;

        // Store Markers data, and use the TagID as the dictionary index
        private static Dictionary<int, MarkerItemInfo> m_MarkerDic = new Dictionary<int, MarkerItemInfo>();

        // Current Marker's latitude and longtitude value, default is Beijing
        private double CurrentLat = 39.90469;
        /// <summary>
        /// Passed as the start coordinates of the add-marker dialog in AddMarker_Clicked; no code
        /// in this class assigns new values to CurrentLat or CurrentLng.
        /// </summary>
        private double CurrentLng = 116.40717;

        // Current Marker tag, and it is a object type
        private object CurrentMarkerTag = -1;

        // Addresses and Latlng transformations
        private Dictionary<string, PointLatLng> LocationLatLngDic = new Dictionary<string, PointLatLng>();

        // Addresses of search results
        private ArrayList locations = new ArrayList();

        // Mark icon image file
        private Image bitmapB = global::ObriNix.Properties.Resources.mark_b;
        /// <summary>
        /// The resource images are shared by reference between markers, and UpdateMarkerInfo and
        /// the ChangeIcon methods change a marker's icon by pointing it at one of these fields.
        /// </summary>
        private Image bitmapR = global::ObriNix.Properties.Resources.mark_r;
        private Image bitmapG = global::ObriNix.Properties.Resources.mark_g;
        private Image bitmapY = global::ObriNix.Properties.Resources.mark_y;
        private Image bitmapHmi = global::ObriNix.Properties.Resources.map_hmi;
        #endregion

        #region Designer Variables
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip SearchTool;
        private System.Windows.Forms.ToolStripTextBox AddressToSearch;
        private System.Windows.Forms.ToolStripSeparator Separator4;
        private System.Windows.Forms.ToolStripLabel Areas;
        private System.Windows.Forms.ToolStripTextBox Area;
        private System.Windows.Forms.ToolStripButton SearchBTN;
        private System.Windows.Forms.ToolStripSeparator Separator2;
        private System.Windows.Forms.ToolStripComboBox SearchResults;
        private System.Windows.Forms.ToolStripSeparator Separator3;
        private System.Windows.Forms.ToolStripButton SetMarker;
        private System.Windows.Forms.Label Coordinates;
        private GMap.NET.WindowsForms.GMapControl gmap;
        private System.Windows.Forms.ToolStripButton ToolBarControl;
        /// <summary>
        /// Remembers the marker it was opened for in gmarker; MenuItems_Click reads that field and
        /// identifies the clicked item by its position 0 to 2.
        /// </summary>
        private MapContextMenus MarkInfoContextMenu;
        private System.Windows.Forms.ToolStripMenuItem Information;
        private System.Windows.Forms.ToolStripMenuItem Delete;
        private System.Windows.Forms.ToolStripMenuItem Refreshes;
        private System.Windows.Forms.ToolStripMenuItem CancelOp;
        /// <summary>
        /// Opened by Gmap_OnMarkerClick for any button other than left; its item handlers act on
        /// the tag stored in CurrentMarkerTag.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip RightContextMenu;
        private System.Windows.Forms.ToolStripMenuItem tooltipMode;
        private System.Windows.Forms.ToolStripMenuItem hmiSettings;
        private System.Windows.Forms.ToolStripMenuItem mqttSettings;
        private System.Windows.Forms.ToolStripMenuItem cancelMenuItem;
        private System.Windows.Forms.ToolStripMenuItem onMouseOverToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alwaysToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem neverToolStripMenuItem;
        #endregion

        #region SecurityImplementation
        // C# component security simulation
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// Used by AddMarkerFrm's panel mouse-down: releasing the mouse capture first lets the sent
        /// WM_NCLBUTTONDOWN start a window move.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        public static extern bool ReleaseCapture();

        // Foreground and focus on IE services
        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// InfosForm's constructor calls this on its own handle to bring the details window to the
        /// front.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Called by regasm during COM registration; the registry work is delegated to
        /// ActiveXCtrlHelper, and any exception is printed and then rethrown so the registration
        /// tool reports the failure.
        /// </summary>
        [ComRegisterFunction]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Register(Type t)
        {
            try
            {
                ActiveXCtrlHelper.RegasmRegisterControl(t);
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Mirror of Register for unregistration, with the same print-and-rethrow handling of
        /// errors.
        /// </summary>
        [ComUnregisterFunction]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Unregister(Type t)
        {
            try
            {
                ActiveXCtrlHelper.RegasmUnregisterControl(t);
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Both flags are always true in this class; they decide which INTERFACESAFE bit
        /// GetInterfaceSafetyOptions reports as enabled and whether SetInterfaceSafetyOptions
        /// returns S_OK.
        /// </summary>
        private bool _fSafeForScripting = true;
        private bool _fSafeForInitializing = true;

        /// <summary>
        /// Compared with riid.ToString("B").ToUpperInvariant(), so each constant must stay in
        /// braced, upper-case form for the switch cases to match.
        /// </summary>
        private const string _IID_IDispatch = "{00020400-0000-0000-C000-000000000046}";
        private const string _IID_IDispatchEx = "{A6EF9860-C720-11D0-9337-00A0C90DCAA9}";
        private const string _IID_IPersistStorage = "{0000010A-0000-0000-C000-000000000046}";
        private const string _IID_IPersistStream = "{00000109-0000-0000-C000-000000000046}";
        private const string _IID_IPersistPropertyBag = "{37D84F60-42CB-11CE-8135-00AA004BB851}";

        /// <summary>
        /// Single-bit flags combined with bitwise OR in the option masks; together they make 3.
        /// </summary>
        private const Int32 INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        private const Int32 INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;
        private const Int32 S_OK = 0;
        /// <summary>
        /// The unchecked casts keep each HRESULT's bit pattern as a negative Int32, which is how
        /// COM reads the returned int.
        /// </summary>
        private const Int32 E_FAIL = unchecked((Int32)0x80004005);
        private const Int32 E_NOINTERFACE = unchecked((Int32)0x80004002);
        #endregion

        #region ConstructFunctions
        /// <summary>
        /// InitializeComponent has to run first because every following line touches controls it
        /// creates; the language defaults to simplified Chinese, which ShowMessage and the
        /// add-marker dialog read later.
        /// </summary>
        public GMapActiveXCtrl(){
            InitializeComponent();
            
            SearchTool.BringToFront();
            SearchTool.Visible = false;

            // Making the label a child of gmap puts it on top of the map surface, where
            // Gmap_MouseMove writes the cursor's coordinates into it.
            this.Coordinates.Parent = this.gmap;
            this.gmap.BackColor = Color.Transparent;
            this.gmap.DisableFocusOnMouseEnter = true;

            // 控件語言版本 
            LANGUAGES = (uint)Language.SIMPLECHINESE;

            // Separator4, Areas and Area are hidden and Area is emptied, overriding the preset
            // city text, so searches go out with an empty city, which SearchAddress treats as no
            // area limit.
            this.Separator4.Visible = false;

            this.Area.Text = string.Empty;
            this.Area.Visible = false;
            this.Areas.Visible = false;

            //listen for any control manipulations of focus
            this.LostFocus += new EventHandler(CSActiveXCtrl_LostFocus);
            // Every child added to this control later is wired to ValidationHandler through
            // ActiveXCtrlHelper, so focus leaving a child can raise Leave and Validating on this
            // control.
            this.ControlAdded += new ControlEventHandler(CSActiveXCtrl_ControlAdded);
            this.gmap.MouseClick += new System.Windows.Forms.MouseEventHandler(this.GMap_MouseClick);

            //initialize, as we can not have constructors in com visible object, we have to call if manualy 
            this.OnCreateControl();
        }

        void CSActiveXCtrl_ControlAdded(object sender, ControlEventArgs e)
        {
            ActiveXCtrlHelper.WireUpHandlers(e.Control, new EventHandler(ValidationHandler));
        }

        /// <summary>
        /// Runs the Leave, Validating, Validated sequence a normal container would run; it returns
        /// early while focus is still inside this control, and when a Validating handler cancels,
        /// focus goes back to the active child and Validated is not raised.
        /// </summary>
        internal void ValidationHandler(object sender, EventArgs e)
        {
            if (this.ContainsFocus)
            {
                return;
            }
            this.OnLeave(e);
            if (this.CausesValidation)
            {
                CancelEventArgs args = new CancelEventArgs();
                this.OnValidating(args);
                if (args.Cancel && this.ActiveControl != null)
                {
                    this.ActiveControl.Focus();
                    return;
                }
                this.OnValidated(e);
            }
        }

        /// <summary>
        /// Turns window messages from the COM host into WinForms focus events: WM_SETFOCUS raises
        /// Enter, a left or right button press on a child reported through WM_PARENTNOTIFY raises
        /// Enter when focus is outside, and WM_DESTROY disposes the control.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == 0x7)//WM_SETFOCUS
            {
                OnEnter(EventArgs.Empty);
            }
            else if (m.Msg == 0x0210/*WM_PARENTNOTIFY*/)
            {
                if (m.WParam.ToInt32() == 0x0201 /*WM_LBUTTONDOWN*/ ||
                    m.WParam.ToInt32() == 0x0204 /*WM_RBUTTONDOWN*/)
                {
                    if (!ContainsFocus)
                    {
                        OnEnter(EventArgs.Empty);
                    }
                }

            }
            else if (m.Msg == 0x0002/*WM_DESTROY*/)
            {
                // Checking IsDisposed and Disposing keeps Dispose from being started again when
                // disposal is already complete or in progress.
                if (!this.IsDisposed && !this.Disposing)
                {
                    this.Dispose();
                }
            }

            // Runs for every message, including WM_DESTROY after Dispose, so default window
            // processing is never skipped.
            base.WndProc(ref m);
        }

        /// Handles the control focus issue.
        void CSActiveXCtrl_LostFocus(object sender, EventArgs e)
        {
            ActiveXCtrlHelper.HandleFocus(this);
        }

        /// <summary>
        /// Reports both INTERFACESAFE bits as supported for any IID, then enables the caller bit
        /// for IDispatch and IDispatchEx and the data bit for the three persistence interfaces;
        /// other IIDs return E_NOINTERFACE and leave pdwEnabledOptions as passed. Example: a query
        /// for IDispatch gives supported 3, enabled 1 and S_OK.
        /// </summary>
        public int GetInterfaceSafetyOptions(
             ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions)
        {
            int Rslt = E_FAIL;

            // Guid.ToString("B") produces lower-case hex inside braces, so upper-casing it is what
            // lets it equal the upper-case constants.
            string strGUID = riid.ToString("B").ToUpperInvariant();
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
            switch (strGUID)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    Rslt = S_OK;
                    pdwEnabledOptions = 0;
                    if (_fSafeForScripting == true)
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER;
                    break;
                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    Rslt = S_OK;
                    pdwEnabledOptions = 0;
                    if (_fSafeForInitializing == true)
                        // We can Init controls with persistent data
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_DATA;
                    break;
                default:
                    Rslt = E_NOINTERFACE;
                    break;
            }
            return Rslt;
        }

        /// <summary>
        /// Succeeds only when the requested bits, masked by dwOptionSetMask, equal exactly the one
        /// bit allowed for that interface group and the matching flag is true; otherwise E_FAIL
        /// stays. Example: for IDispatch, mask 3 with enabled 1 yields 1 and S_OK, while enabled 3
        /// yields 3 and E_FAIL.
        /// </summary>
        public int SetInterfaceSafetyOptions(
            ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            int Rslt = E_FAIL;


            string strGUID = riid.ToString("B").ToUpperInvariant();
            switch (strGUID)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_CALLER) &&
                    (_fSafeForScripting == true))
                        Rslt = S_OK;
                    break;
                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_DATA) &&
                    (_fSafeForInitializing == true))
                        Rslt = S_OK;
                    break;
                default:
                    Rslt = E_NOINTERFACE;
                    break;
            }
            return Rslt;
        }
        #endregion

        #region ActivexInterfaces

        // Language version0：English；1：简体中文；2：繁体中文
        [Description("设置控件语言选项，0：英文；1：简体中文；2：繁体中文")]
        public uint LANGUAGES { get; set; }

        /// <summary>
        /// Explicit implementations of the COM interface that forward Visible and Enabled to the
        /// Control properties of the same name.
        /// </summary>
        bool AxGmapActiveXCtrl.Visible
        {
            get { return this.Visible; }
            set { this.Visible = value; }
        }

        bool AxGmapActiveXCtrl.Enabled
        {
            get { return this.Enabled; }
            set { this.Enabled = value; }
        }

        /// <summary>
        /// 设置搜索栏标签和地址信息的字体颜色
        /// </summary>
        public int LatLngForeColor{
            // Maps the label colour back to a code: White 0, Red 1, Green 2, Blue 3; any other
            // colour, including the DarkBlue the setter uses for unknown codes, reads back as -1.
            get
            {
                if (Coordinates.ForeColor == System.Drawing.Color.White)
                {
                    return 0;
                }
                else if (Coordinates.ForeColor == System.Drawing.Color.Red)
                {
                    return 1;
                }
                else if (Coordinates.ForeColor == System.Drawing.Color.Green)
                {
                    return 2;
                }
                else if (Coordinates.ForeColor == System.Drawing.Color.Blue)
                {
                    return 3;
                }
                else
                {
                    return -1;
                }
            }
            // Codes outside 0 to 3 set DarkBlue, so writing 7 and then reading gives -1, not 7.
            set{
                switch (value)
                {
                    case 0:
                        Coordinates.ForeColor = System.Drawing.Color.White;
                        break;
                    case 1:
                        Coordinates.ForeColor = System.Drawing.Color.Red;
                        break;
                    case 2:
                        Coordinates.ForeColor = System.Drawing.Color.Green;
                        break;
                    case 3:
                        Coordinates.ForeColor = System.Drawing.Color.Blue;
                        break;
                    default:
                        Coordinates.ForeColor = System.Drawing.Color.DarkBlue;
                        break;
                }
            }
        }
        
        /// <summary>
        /// 搜索条是否可见
        /// </summary>
        public bool SearchBarVisible
        {
            get { return this.SearchTool.Visible; }
            set { this.SearchTool.Visible = value; }
        }

        /// <summary>
        /// If the tag is in m_MarkerDic and also drawn, the marker is moved and retitled in place
        /// and keeps its icon. Otherwise a new green marker is built, and its dictionary entry is
        /// stored only after the overlay accepted it, so a refusal at the 1000 limit leaves
        /// m_MarkerDic unchanged. A tag still in the dictionary but no longer drawn takes the
        /// new-marker path and its entry is replaced.
        /// </summary>
        public bool AddMarkerByLatLng(int tag, double Lat, double Lng, string tipInfo)
        {
            if (m_MarkerDic.ContainsKey(tag) && FindMarker(tag) != null)
            {
                GMapMarker oldMarker = FindMarker(tag);
                oldMarker.Position = new PointLatLng(Lat, Lng);
                oldMarker.ToolTipText = tipInfo;

                // Update Marker Info
                MarkerItemInfo info = m_MarkerDic[tag];
                info.Lat = Lat;
                info.Lng = Lng;
                info.TagName = tipInfo;
                m_MarkerDic[tag] = info;

                return true;
            }

            MarkerItemInfo mark_item = new MarkerItemInfo(tag);
            GMapMarkerImage imgMarker = new GMapMarkerImage(new PointLatLng(Lat, Lng), bitmapG);
            imgMarker.ToolTipText = tipInfo;
            // The tag is stored boxed as an int; FindMarker, the click handler and the menu
            // handlers unbox it with (int), so it must stay an int.
            imgMarker.Tag = tag;
            imgMarker.ToolTip.Fill = Brushes.Black;
            imgMarker.ToolTip.Foreground = Brushes.White;
            imgMarker.ToolTip.Stroke = Pens.Black;
            imgMarker.ToolTip.TextPadding = new Size(16, 16);

            mark_item.Lat = Lat;
            mark_item.Lng = Lng;
            mark_item.TagName = tipInfo;
            mark_item.Initialized = true;

            // The limit counts the overlay's markers, so the search marker counts toward the 1000
            // once MarkSearchedResults has added it.
            if (markersOverlay.Markers.Count < MAX_MARKER_NUM)
            {
                markersOverlay.Markers.Add(imgMarker);
            }
            else
            {
                MessageBox.Show("Markers number reaches the Limitation 1000!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            m_MarkerDic[tag] = mark_item;
            // Refits the view around all overlay markers after each successful add, so the map
            // jumps to show the new marker alongside the others.
            gmap.ZoomAndCenterMarkers(markersOverlay.Id);
            return true;
        }

        /// <summary>
        /// Removes only the drawn marker and returns false when no overlay marker has that tag; the
        /// m_MarkerDic entry and its Initialized flag are kept, so a later AddMarkerByLatLng with
        /// the same tag creates a fresh marker and replaces the entry.
        /// </summary>
        public bool RemoveMarker(int id)
        {
            GMapMarker targetMarker = FindMarker(id);
            if (targetMarker == null)
                return false;

            markersOverlay.Markers.Remove(targetMarker);
            return true;
        }

        /// <summary>
        /// Inverse wrapper around SearchBarVisible: passing true hides the search strip.
        /// </summary>
        public void HideSearchToolBar(bool hide)
        {
            SearchBarVisible = !hide; 
        }

        /// <summary>
        /// Applies to every overlay marker, the search marker included once it has been added; 0
        /// shows tooltips on mouse over, 1 never, 2 always, and any other code leaves each marker
        /// unchanged.
        /// </summary>
        public void SetMarkerTooltipMode(int mode)
        {
            foreach (GMapMarker marker in markersOverlay.Markers)
	        {
                switch (mode)
                {
                    case 0:
                        marker.ToolTipMode = MarkerTooltipMode.OnMouseOver;
                        break;
                    case 1:
                        marker.ToolTipMode = MarkerTooltipMode.Never;
                        break;
                    case 2:
                        marker.ToolTipMode = MarkerTooltipMode.Always;
                        break;
                }
	        }
        }

        /// <summary>
        /// Example: code 7 selects Bing, 12 keeps whatever provider is current, and an unlisted
        /// code such as -1 or 13 selects AMap.
        /// </summary>
        public void SetMapProvider(int MapProvider){
            switch (MapProvider)
                {
                    case Map_Provider_AMap:
                        gmap.MapProvider = GMap.NET.MapProviders.AMapProvider.Instance;
                        break;
                    case Map_Provider_GoogleMap:
                        gmap.MapProvider = GMap.NET.MapProviders.GoogleMapProvider.Instance;
                        break;
                    case Map_Provider_GoogleSatelliteMap:
                        gmap.MapProvider = GMap.NET.MapProviders.GoogleSatelliteMapProvider.Instance;
                        break;
                    case Map_Provider_GoogleChinaMap:
                        gmap.MapProvider = GMap.NET.MapProviders.GoogleChinaMapProvider.Instance;
                        break;
                    case Map_Provider_GoogleChinaSatelliteMap:
                        gmap.MapProvider = GMap.NET.MapProviders.GoogleChinaSatelliteMapProvider.Instance;
                        break;
                    case Map_Provider_OpenStreetMap:
                        gmap.MapProvider = GMap.NET.MapProviders.OpenStreetMapProvider.Instance;
                        break;
                    case Map_Provider_OpenCycleMap:
                        gmap.MapProvider = GMap.NET.MapProviders.OpenCycleMapProvider.Instance;
                        break;
                    case Map_Provider_BingMap:
                        gmap.MapProvider = GMap.NET.MapProviders.BingMapProvider.Instance;
                        break;
                    case Map_Provider_BingSatelliteMap:
                        gmap.MapProvider = GMap.NET.MapProviders.BingSatelliteMapProvider.Instance;
                        break;
                    case ArcGIS_Imagery_World_2D:
                        gmap.MapProvider = GMap.NET.MapProviders.ArcGIS_Imagery_World_2D_MapProvider.Instance;
                        break;
                    case ArcGIS_World_Topo_Map:
                        gmap.MapProvider = GMap.NET.MapProviders.ArcGIS_World_Topo_MapProvider.Instance;
                        break;
                    case ArcGIS_World_Street_Map:
                        gmap.MapProvider = GMap.NET.MapProviders.ArcGIS_World_Street_MapProvider.Instance;
                        break;
                    case Map_Provider_BaiduMap:
                        break;
                    default:
                        gmap.MapProvider = GMap.NET.MapProviders.AMapProvider.Instance;
                        break;
                }
        }

        /// <summary>
        /// Expects a root object with ClientID, CtrlName and a DevicesList array whose items carry
        /// TagID, Lat, Lng and DeviceName. The overlay is cleared before the file is read, so a
        /// file that then fails the ClientID/CtrlName check leaves the map empty. Each device goes
        /// through AddMarkerByLatLng with DeviceName as tooltip text, and the path is kept in
        /// JsonDataFile for later ModifyJsonData writes.
        /// </summary>
        public bool LoadJsonData(string JsonFilePath)
        {
            if (!File.Exists(JsonFilePath))
            {
                SoftWareValid = false;
                MessageBox.Show("Invalid File Path!!", "Error");
                return false;
            }

            JsonDataFile = JsonFilePath;
            // Only the overlay is cleared, not m_MarkerDic, so tags from an earlier file stay in
            // the dictionary; a tag present in both files is no longer found by FindMarker and
            // therefore gets a new marker and a replaced entry.
            ClearOverlayMarkers();
            using (StreamReader sr = File.OpenText(JsonFilePath))
            {
                using (JsonTextReader jr = new JsonTextReader(sr))
                {
                    // The cast throws if the root is not a JSON object, and a missing ClientID,
                    // CtrlName or device key makes the following ToString or conversion calls
                    // throw.
                    Newtonsoft.Json.Linq.JObject jobj = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JToken.ReadFrom(jr);
                    System.Diagnostics.Debug.WriteLine("Data Received: ");
                    System.Diagnostics.Debug.WriteLine(jobj);

                    ClientName = jobj["ClientID"].ToString();
                    string software_name = jobj["CtrlName"].ToString();
                    // Both the client ID and the control name must match the accepted values; on a
                    // mismatch the method returns false before any device is loaded.
                    if ((ClientName != "PanelVision" && ClientName != "ObriNix") || software_name != "MapActiveX")
                    {
                        SoftWareValid = false;
                        return false;
                    }

                    foreach (var dev_list in jobj["DevicesList"])
                    {
                        Newtonsoft.Json.Linq.JObject jitem = (Newtonsoft.Json.Linq.JObject)dev_list;
                        
                        // 標簽唯一ID
                        int tagid = Convert.ToInt32(jitem["TagID"]);

                        // 標簽緯度信息
                        double lat = Convert.ToDouble(jitem["Lat"]);

                        // 標簽經度信息
                        double lon = Convert.ToDouble(jitem["Lng"]);

                        // 標簽名稱:根據表格第三列的地址信息
                        string info = jitem["DeviceName"].ToString();

                        System.Diagnostics.Debug.WriteLine("Tag{0}:{1},{2}\n", tagid, lat, lon);

                        // Every call refits the view, and a TagID repeated later in the list moves
                        // and retitles the earlier marker instead of adding a second one.
                        AddMarkerByLatLng(tagid, lat, lon, info);
                    }
                    jr.Close();
                }
                sr.Close();
            }

            // Refits the view once more after all devices are in, which also covers a DevicesList
            // with no items.
            gmap.ZoomAndCenterMarkers(markersOverlay.Id);
            return true; 
        }

        /// <summary>
        /// 更新MarkerItemInfo結構體信息到Json文件中
        /// </summary>
        /// <param name="mark"></param>
        /// <returns></returns>
        public bool ModifyJsonData(MarkerItemInfo mark)
        {
            // JsonDataFile is set only by a successful path check in LoadJsonData; before that it
            // is null, File.Exists(null) returns false, and the method shows the error box and
            // returns false.
            if (!File.Exists(JsonDataFile))
            {
                SoftWareValid = false;
                MessageBox.Show("Invalid File Path!!", "Error");
                return false;
            }

            // The file is read again and its ClientID and CtrlName checked again on every call, so
            // changes made to the file since loading are kept and only matching device entries are
            // edited.
            using (StreamReader sr = File.OpenText(JsonDataFile))
            {
                using (JsonTextReader jr = new JsonTextReader(sr))
                {
                    Newtonsoft.Json.Linq.JObject jobj = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JToken.ReadFrom(jr);

                    string ClientName = jobj["ClientID"].ToString();
                    string software_name = jobj["CtrlName"].ToString();
                    if ((ClientName != "PanelVision" && ClientName != "ObriNix") || software_name != "MapActiveX")
                    {
                        SoftWareValid = false;
                        return false;
                    }

                    // Update Json file Item
                    Newtonsoft.Json.Linq.JArray array = (Newtonsoft.Json.Linq.JArray)jobj["DevicesList"];
                    // Every entry whose TagID equals mark.TagID is overwritten, so duplicate IDs
                    // in the file all receive the same values; if none match, the file is still
                    // rewritten with its device list unchanged.
                    for (int i = 0; i < array.Count; i++)
                    {
                        Newtonsoft.Json.Linq.JObject jitem = (Newtonsoft.Json.Linq.JObject)array[i];
                        int getid = Convert.ToInt32(jitem["TagID"]);
                        if (getid == mark.TagID)
                        {
                            jitem["Lat"] = mark.Lat;
                            jitem["Lng"] = mark.Lng;
                            jitem["MarkIcon"] = mark.MarkIcon;
                            jitem["MarkIconFilePath"] = mark.MarkIconFilePath;
                            jitem["TagName"] = mark.TagName;
                            // Address is written under DeviceName, the key LoadJsonData reads as
                            // tooltip text, so the next load shows the address as the marker's
                            // label.
                            jitem["DeviceName"] = mark.Address;
                            jitem["Info"] = mark.Info;
                        }
                    }
                    // With Json.NET's default CloseInput, closing the JsonTextReader also closes
                    // the StreamReader, releasing the file handle so File.WriteAllText can open
                    // the same path for writing.
                    jr.Close();
                    File.WriteAllText(JsonDataFile, jobj.ToString());
                }
                sr.Close();
            }

            return true;
        }

        /// <summary>
        /// 更新Marker的tooltip內容信息，同時可以更改Marker的圖標
        /// </summary>
        /// <param name="tagId"></param>
        /// <param name="info"></param>
        /// <param name="img"></param>
        /// <returns></returns>
        public bool UpdateMarkerInfo(int tagId, string info, int img = 0)
        {
            // Only the Info field of the entry changes, and the tooltip is rebuilt from the stored
            // TagName plus info. Example: TagName "Pump 3" with info "Running" gives "Pump 3", a
            // dashed line and "Running" on three lines, while empty info shows just "Pump 3".
            GMapMarker targetMarker = FindMarker(tagId);
            if (targetMarker == null)
                return false;
            // The indexer throws when the tag is drawn on the overlay but has no dictionary entry.
            MarkerItemInfo targetItem = m_MarkerDic[tagId];

            targetItem.Info = info;
            m_MarkerDic[tagId] = targetItem;    // More quicker than LINQ

            // Near alignment left-aligns the lines of the multi-line tooltip.
            targetMarker.ToolTip.Format.Alignment = StringAlignment.Near;
            if (!string.IsNullOrEmpty(info))
            {
                targetMarker.ToolTipText = string.Format("{0}\n------------------------\n{1}", targetItem.TagName, info);
            }
            else
            {
                targetMarker.ToolTipText = targetItem.TagName;
            }


            // img codes are 0 red, 1 green, 2 blue, 3 yellow and anything else blue; since the
            // default is 0, a call without img turns the marker red. The as-casts rely on the
            // marker being a GMapMarkerImage, which is the type every marker added in this class
            // has.
            switch (img)
            {
                case 0:
                    (targetMarker as GMapMarkerImage).Images = bitmapR;
                    break;
                case 1:
                    (targetMarker as GMapMarkerImage).Images = bitmapG;
                    break;
                case 2:
                    (targetMarker as GMapMarkerImage).Images = bitmapB;
                    break;
                case 3:
                    (targetMarker as GMapMarkerImage).Images = bitmapY;
                    break;
                default:
                    (targetMarker as GMapMarkerImage).Images = bitmapB;
                    break;
            }
            
            // Refresh forces the map control to repaint so the new icon and tooltip appear at
            // once.
            markersOverlay.Control.Refresh();
            return true;
        }

        /// <summary>
        /// 由Marker的TagId來查找對應的Marker對象
        /// </summary>
        /// <param name="tagId"></param>
        /// <returns></returns>
        private GMapMarker FindMarker(int tagId)
        {
            // Linear scan that returns the first overlay marker whose tag equals tagId, or null
            // when none does.
            foreach (var marker in markersOverlay.Markers)
            {
                if ((int)marker.Tag == tagId)
                    return marker;
            }
            return null;
        }


        #endregion CS Control Methods

        #region Map Functions

        /// <summary>
        /// Runs on gmap's Load event and is the only place markersOverlay is created; it also
        /// builds the search marker, which is not put on any overlay until MarkSearchedResults adds
        /// it.
        /// </summary>
        private void Map_Load(object sender, EventArgs e)
        {
            // Map provider
            gmap.MapProvider = GMap.NET.MapProviders.AMapProvider.Instance;
            // ServerAndCache loads tiles from the provider and stores them in the cache folder set
            // below, a path relative to the process's current directory.
            GMaps.Instance.Mode = GMap.NET.AccessMode.ServerAndCache;

            gmap.ShowCenter = false;                                    // Hide red marker at map center  
            gmap.DragButton = System.Windows.Forms.MouseButtons.Left;   // Config map move sensibility
            gmap.CacheLocation = "./MapCache";                          // Local cache configuration     
            gmap.SetPositionByKeywords("China, China");

            // Add markers
            markersOverlay = new GMapOverlay("markers");
            markersOverlay.IsVisibile = true;
            gmap.Overlays.Add(markersOverlay);

            // Search result marker
            marker = new GMapMarkerImage(new PointLatLng(31.230378, 121.473658), bitmapR);
            // The search marker keeps tag 0, so once it is on the overlay FindMarker(0) and the
            // tag-based loops over the overlay see it like any other marker.
            marker.IsHitTestVisible = true;
            marker.ToolTipText = "Hello World!!";
            marker.ToolTip.Fill = Brushes.Black;
            marker.ToolTip.Foreground = Brushes.White;
            marker.ToolTip.Stroke = Pens.Black;
            marker.ToolTip.TextPadding = new Size(16, 16);
            marker.Tag = 0;
            marker.ToolTipMode = MarkerTooltipMode.OnMouseOver;
            gmap.ZoomAndCenterMarkers(markersOverlay.Id);
        }

        /// <summary>
        /// Saves the clicked marker's tag for the right-click menu handlers, which set it back to
        /// -1 after use; a left click raises MarkerClicked with op -1, any other button shows
        /// RightContextMenu at the click point converted to screen coordinates.
        /// </summary>
        private void Gmap_OnMarkerClick(GMapMarker item, System.Windows.Forms.MouseEventArgs e)
        {
            // 記錄當前操作的TagId
            this.CurrentMarkerTag = item.Tag;

            // Display the Infomation of this marker
            if (e.Button == MouseButtons.Left)
            {
                MarkerClicked?.Invoke((int)item.Tag, -1);
            }
            else
            {
                RightContextMenu.Show(this.PointToScreen(e.Location));
            }
        }

        /// <summary>
        /// 搜索结果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchBtn_Click(object sender, EventArgs e)
        {
            // 每次input新的查询参数，清空上一次搜索结果      
            if (this.SearchResults.Items.Count > 0)
            {
                this.SearchResults.Items.Clear();
            }

            if (AddressToSearch.Text == "" || AddressToSearch.Text == null)
            {
                MessageBox.Show("请输入正确的搜索关键字和区域名！", "错误信息");
                return;
            }
            // SearchAddress fills locations and LocationLatLngDic before it returns, so the
            // results can be listed right away; an empty result leaves the combo box cleared.
            SearchAddress(AddressToSearch.Text, Area.Text);

            // 在List视窗中，列出搜索到的地址结果 
            if (locations.Count == 0)
                return;

            for (int i = 0; i < locations.Count; i++)
            {
                SearchResults.Items.Add(locations[i]);
            }
            // Opening the drop-down shows the results at once, and picking one raises
            // SearchResult_SelectedIndexChanged.
            SearchResults.DroppedDown = true;
        }

        /// <summary>
        /// Items were added in the same order as locations, so the combo box index is also the
        /// index into locations.
        /// </summary>
        private void SearchResult_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = SearchResults.SelectedIndex;
            marker.IsVisible = true;
            MarkSearchedResults(index);
        }

        /// <summary>
        /// 记录当前标记，实时标记离线地图Label变化      
        /// 注意：标记拖拽到任意位置，都不影响标记的理论位置      
        /// </summary>        
        private void SetMarker_Click(object sender, EventArgs e)
        {
            // Copies the search marker's position, image, tooltip text and tooltip mode into a new
            // overlay marker. This marker gets no m_MarkerDic entry, and at the 1000 limit the
            // counter increment is undone and nothing is added, with no message shown.
            GMapMarkerImage imgMarker = new GMapMarkerImage(marker.Position, marker.Images);    // 记录显示的标记位置       
            imgMarker.ToolTipText = marker.ToolTipText;
            imgMarker.ToolTipMode = marker.ToolTipMode;

            // Tag number recording starts from 0
            imgMarker.Tag = ++this.MarkerTagCounter;
            imgMarker.ToolTip.Fill = Brushes.Black;
            imgMarker.ToolTip.Foreground = Brushes.White;
            imgMarker.ToolTip.Stroke = Pens.Black;
            imgMarker.ToolTip.TextPadding = new Size(16, 16);

            // 加入Marker覆盖图层
            if (markersOverlay.Markers.Count < MAX_MARKER_NUM)
            {
                markersOverlay.Markers.Add(imgMarker);
            }
            else
            {
                this.MarkerTagCounter -= 1;
            }

            // Hides the search marker whether or not the copy was added, so the pinned copy is
            // what remains on the map.
            marker.IsVisible = false;                                           // 重置标记为无效        
        }

        /// <summary>
        /// 点击折叠搜索条      
        /// </summary>
        private void ToolBarControl_Click(object sender, EventArgs e)
        {
            // Uses AddressToSearch.Visible as the toggle state to show or hide the search items as
            // a group and flip the arrow icon; the area label and field stay hidden either way.
            if (this.AddressToSearch.Visible == true)
            {
                SetMarker.Visible = false;
                Separator3.Visible = false;
                SearchResults.Visible = false;
                Separator2.Visible = false;
                SearchBTN.Visible = false;
                AddressToSearch.Visible = false;
                this.ToolBarControl.Image = ObriNix.Properties.Resources.right;
                return;
            }
            else if (this.AddressToSearch.Visible == false)
            {
                this.SetMarker.Visible = true;
                this.Separator3.Visible = true;
                this.SearchResults.Visible = true;
                this.Separator2.Visible = true;
                this.SearchBTN.Visible = true;
                this.AddressToSearch.Visible = true;
                this.ToolBarControl.Image = ObriNix.Properties.Resources.left;
                return;
            }
        }

        /// <summary>
        /// 鼠标位置      
        /// </summary>
        private void Gmap_MouseMove(object sender, MouseEventArgs e)
        {
            // Converts the cursor's pixel position to latitude and longitude using the current
            // zoom and the provider's projection, on every mouse move.
            PointLatLng point = gmap.FromLocalToLatLng(e.X, e.Y);
            this.Coordinates.Text = "Coordinates: " + point.ToString();
        }

        /// <summary>
        /// 鼠标点击地图
        /// </summary>
        private void GMap_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            MouseClick?.Invoke();
        }

        /// <summary>
        /// 根据Addr和city名称，搜索在线地址关键字        
        /// </summary>
        private void SearchAddress(string addr, string city)
        {
            // Because city is made non-null first, only an empty addr stops the search below; the
            // combined null test can no longer be true.
            if (city == null)
                city = "";              // 像搜狗一样，不添加具体的area限定，默认所有搜索关键字的AREA范围为全国 

            if (addr == "" || (addr == null && city == null))
                return;

            // The reply's JSON text is passed on whole; a null or empty reply still reaches
            // JsonStringParsed, which then clears the previous results and stops.
            string result = GMap.NET.MapProviders.HttpMethods.GaoDeHttpGet(string.Format("&keywords={0}&city={1}", addr, city));

            // A non-empty reply is also placed on the clipboard, replacing what was there.
            if (!string.IsNullOrEmpty(result))
                Clipboard.SetText(result);
            JsonStringParsed(result);                           // 处理标记信息
        }

        /// <summary>
        /// 对于每次搜索返回的Json数据，stirng -> Latlng      
        /// </summary>
        private PointLatLng StrToLatLng(string str)
        {
            // Expects "lng,lat" with longitude first: "121.47,31.23" gives Lat 31.23 and Lng
            // 121.47. double.Parse uses the current culture, and a string with no comma throws.
            PointLatLng llng;
            llng = new PointLatLng();

            string[] str_array = str.Split(new char[] { ',' });/*逗号分隔符，分割经纬度*/
            llng.Lat = double.Parse(str_array[1]);/*浮点类型*/
            llng.Lng = double.Parse(str_array[0]);
            return llng;
        }

        /// <summary>
        /// 转到特定搜索对象  
        /// </summary>
        /// <param name="num"></param>
        private void MarkSearchedResults(int num)
        {
            // If the chosen name is missing from LocationLatLngDic, TryGetValue leaves point at
            // the default 0,0. The search marker is added to the overlay once and only moved
            // afterwards, and the view refits around all overlay markers, not just this result.
            PointLatLng point;
            point = new PointLatLng();

            LocationLatLngDic.TryGetValue((string)locations[num], out point);
            marker.Position = point;
            marker.ToolTipText = locations[num].ToString();
            if (!markersOverlay.Markers.Contains(marker))
                markersOverlay.Markers.Add(marker);
            gmap.ZoomAndCenterMarkers(markersOverlay.Id);
        }

        /// <summary>
        /// Clears the previous results first, so a failed or empty search leaves both collections
        /// empty. Only status 1 with info OK is accepted; each POI gives a name and a location, and
        /// a repeated name keeps one dictionary entry holding the last position while appearing
        /// several times in locations, all pointing to that last position.
        /// </summary>
        private void JsonStringParsed(string jsonStr)
        {
            Newtonsoft.Json.Linq.JObject jobj = null;
            locations.Clear();
            LocationLatLngDic.Clear();
            if (string.IsNullOrEmpty(jsonStr))
                return;

            jobj = Newtonsoft.Json.Linq.JObject.Parse(jsonStr);

            // (string)jobj["status"] 是json内置解析函数      
            if (int.Parse((string)jobj["status"]) != 1 || (string)jobj["info"] != "OK")          // Amap-高德地图
                return;

            if (int.Parse((string)jobj["count"]) >= 1)
            {
                // pois is turned back into text and parsed as a JArray, and each element is parsed
                // again as a JObject before its name and location are read.
                Newtonsoft.Json.Linq.JArray jarray = Newtonsoft.Json.Linq.JArray.Parse(jobj["pois"].ToString());

                for (int i = 0; i < jarray.Count; i++)
                {
                    Newtonsoft.Json.Linq.JObject js_pois = Newtonsoft.Json.Linq.JObject.Parse(jarray[i].ToString());
                    string formatted_address = js_pois["name"].ToString();
                    string location = js_pois["location"].ToString();

                    PointLatLng llng = StrToLatLng(location);       // 字符串坐标， 转化为LatLng格式            
                    locations.Add(formatted_address);               // 记录搜索路线结果
                    LocationLatLngDic[formatted_address] = llng;    // 添加标记信息，for-Split不影响     
                }
            }
        }
        
        /// <summary>
        /// 按ToolTipText更改已添加的Marker的圖標
        /// </summary>
        /// <param name="gmarker"></param>
        /// <param name="img"></param>
        private void ChangeIconByMarkerText(MarkerStateImg img, GMapMarkerImage gmarker)
        {
            // Changes every marker whose tooltip text equals the given marker's, so markers
            // sharing a text change together; each overlay item is cast to GMapMarkerImage by the
            // foreach.
            foreach (GMapMarkerImage marker in markersOverlay.Markers)
            {
                if (marker.ToolTipText == gmarker.ToolTipText)
                {
                    switch (img)
                    {
                        case MarkerStateImg.Red:
                            marker.Images = bitmapR;
                            break;
                        case MarkerStateImg.Green:
                            marker.Images = bitmapG;
                            break;
                        case MarkerStateImg.Blue:
                            marker.Images = bitmapB;
                            break;
                        case MarkerStateImg.Yellow:
                            marker.Images = bitmapY;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        ///  按Tag更改已添加的Marker的圖標
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="img"></param>
        private void ChangeIconByMarkerTag(int tag, MarkerStateImg img)
        {
            // Same icon switch as above but matched by tag, so every marker carrying that tag
            // changes; an enum value outside the four colours changes nothing.
            foreach (GMapMarkerImage marker in markersOverlay.Markers)
            {
                if ((int)marker.Tag == tag)
                {
                    switch (img)
                    {
                        case MarkerStateImg.Red:
                            marker.Images = bitmapR;
                            break;
                        case MarkerStateImg.Green:
                            marker.Images = bitmapG;
                            break;
                        case MarkerStateImg.Blue:
                            marker.Images = bitmapB;
                            break;
                        case MarkerStateImg.Yellow:
                            marker.Images = bitmapY;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Takes a PointLatLng, draws a blue marker and leaves Initialized false in the new entry.
        /// For a tag already in the dictionary only the drawn marker is moved and retitled, and the
        /// entry keeps its stored position and name.
        /// </summary>
        private bool AddMarkerByPoint(int tag, PointLatLng lnglat, string tipText)
        {
            if (m_MarkerDic.ContainsKey(tag))
            {
                GMapMarker oldMarker = FindMarker(tag);
                oldMarker.Position = lnglat;
                oldMarker.ToolTipText = tipText;

                return true;
            }

            MarkerItemInfo mark_item = new MarkerItemInfo(tag);
            GMapMarkerImage imgMarker = new GMapMarkerImage(new PointLatLng(lnglat.Lat, lnglat.Lng), bitmapB);
            imgMarker.ToolTipText = tipText;
            imgMarker.Tag = tag;
            imgMarker.ToolTip.Fill = Brushes.Black;
            imgMarker.ToolTip.Foreground = Brushes.White;
            imgMarker.ToolTip.Stroke = Pens.Black;
            imgMarker.ToolTip.TextPadding = new Size(16, 16);

            mark_item.Lat = lnglat.Lat;
            mark_item.Lng = lnglat.Lng;
            mark_item.TagName = tipText;

            if (markersOverlay.Markers.Count <= MAX_MARKER_NUM)
            {
                markersOverlay.Markers.Add(imgMarker);
            }
            else
            {
                MessageBox.Show("Markers number reaches the Limitation 1000!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            // Dictionary.Add throws on a duplicate key, but the ContainsKey branch above has
            // already returned for that case.
            m_MarkerDic.Add(tag, mark_item);
            gmap.ZoomAndCenterMarkers(markersOverlay.Id);
            return true;
        }

        /// <summary>
        /// 清除GMapControl.Markers覆蓋的所有的Mark對象
        /// </summary>
        private void ClearOverlayMarkers()
        {
            // Clears markersOverlay only; m_MarkerDic and the search marker field are left as they
            // are, and the search marker can be added again by MarkSearchedResults.
            markersOverlay.Clear();
        }
        #endregion

        #region Control Methods

        public void ControlsMethod(ushort para)
        {
        }

        #endregion

        #region MouseRightBtnPressMenu
        /// <summary>
        /// ContextMenuStrip that keeps the marker it was opened for, so its ItemClicked handler can
        /// act on that marker after the menu closes.
        /// </summary>
        private class MapContextMenus : System.Windows.Forms.ContextMenuStrip
        {
            public GMapMarker gmarker;

            public MapContextMenus(System.ComponentModel.IContainer container) : base(container)
            {
            }

            /// <summary>
            /// The marker is stored before the menu is shown, so gmarker is already set when an
            /// item is clicked; ref only makes the caller pass a variable.
            /// </summary>
            public void Show(ref GMap.NET.WindowsForms.GMapMarker marker, Point pt)
            {
                gmarker = marker;
                Show(pt);
            }
        }

        /// <summary>
        /// Matches the clicked item by its position: 0 shows the marker's details on a background
        /// thread, 1 removes it from the overlay and marks its entry uninitialized, 2 repaints the
        /// map, and 3 does nothing. Reordering the menu items changes which action each one runs.
        /// </summary>
        private void MenuItems_Click(object sender, ToolStripItemClickedEventArgs e)
        {
            // 信息:打开Infomation对话框
            if (((ContextMenuStrip)sender).Items[0] == e.ClickedItem)
            {
                ParameterizedThreadStart pt_thread = new ParameterizedThreadStart(this.ShowMessage);
                Thread messageThread = new Thread(pt_thread);
                messageThread.IsBackground = true;
                // The marker is handed to the thread as its start argument; ShowMessage reads its
                // tag, position and tooltip text from that thread.
                messageThread.Start(((MapContextMenus)sender).gmarker);
            }

            // 删除:刪除Mark
            else if (((ContextMenuStrip)sender).Items[1] == e.ClickedItem)
            {
                int tagId = ((int)((MapContextMenus)sender).gmarker.Tag);

                markersOverlay.Markers.Remove(((MapContextMenus)sender).gmarker);
                var info = m_MarkerDic[tagId];
                // With Initialized false, InitTagsList offers this tag again the next time the
                // add-marker dialog opens.
                info.Initialized = false;
                m_MarkerDic[tagId] = info;
            }

            // 刷新:刷新Mark
            else if (((ContextMenuStrip)sender).Items[2] == e.ClickedItem)
            {
                gmap.Refresh();
            }
        }

        /// <summary>
        /// 開線程執行，否則界面卡死
        /// </summary>
        /// <param name="marker"></param>
        private void ShowMessage(Object marker)
        {
            // Builds three lines (tag, position, tooltip text) in the language set in LANGUAGES,
            // English for unknown values, then shows InfosForm modally on this worker thread; as a
            // background thread it ends with the process even while the window is open.
            GMapMarker funMarker = (GMapMarker)marker;
            String infos = "";

            // Compose Information
            switch (this.LANGUAGES)
            {
                case (uint)Language.ENGLISH:
                    infos = infos + "Tag:\t" + (funMarker.Tag);
                    infos = infos + "\nLatLng:" + "\n\t" + funMarker.Position.ToString();
                    infos = infos + "\nInfo:" + "\n\t" + funMarker.ToolTipText;
                    break;

                case (uint)Language.SIMPLECHINESE:

                    infos = infos + "编号:\t" + (funMarker.Tag);
                    infos = infos + "\n经纬度:" + "\n\t" + funMarker.Position.ToString();
                    infos = infos + "\n信息:" + "\n\t" + funMarker.ToolTipText;
                    break;

                case (uint)Language.TRADITIONALCHINESE:

                    infos = infos + "編號:\t" + (funMarker.Tag);
                    infos = infos + "\n經緯度:" + "\n\t" + funMarker.Position.ToString();
                    infos = infos + "\n信息:" + "\n\t" + funMarker.ToolTipText;
                    break;
                default:
                    infos = infos + "Tag:\t" + (funMarker.Tag);
                    infos = infos + "\nLatLng:" + "\n\t" + funMarker.Position.ToString();
                    infos = infos + "\nInfo:" + "\n\t" + funMarker.ToolTipText;
                    break;

            }

            // The form is created on this worker thread, which owns its window; TopMost keeps it
            // above the host window.
            InfosForm info_diag = new InfosForm();
            info_diag.TopLevel = true;
            info_diag.TopMost = true;
            info_diag.InfosString = infos;
            info_diag.ShowDialog();
        }

        /// <summary>
        /// 添加標記
        /// </summary>
        private void AddMarker_Clicked(object sender, EventArgs e)
        {
            // The static LanguageSetting must be set before the dialog is constructed, because its
            // InitializeComponent reads it to choose label texts.
            AddMarkerFrm.LanguageSetting = LANGUAGES;
            // The dialog lists only tags already in m_MarkerDic with Initialized false, so no new
            // tag number can be entered; if none is free, OK is disabled and only Cancel closes
            // it.
            AddMarkerFrm addFrm = new AddMarkerFrm(CurrentLat, CurrentLng);
            if (addFrm.ShowDialog() == DialogResult.OK)
            {
                // The entry is marked initialized again below because AddMarkerByLatLng may have
                // taken its update branch, which does not touch that flag.
                if (AddMarkerByLatLng(addFrm.Tags, addFrm.Lat, addFrm.Lng, addFrm.MarkInfo))
                {
                    MarkerItemInfo item = m_MarkerDic[addFrm.Tags];
                    item.Initialized = true;
                    m_MarkerDic[addFrm.Tags] = item;

                    // jsonItem is a copy of the struct, so Info, Address and the icon fields set
                    // below go only to the JSON file, not into m_MarkerDic.
                    MarkerItemInfo jsonItem = item;
                    jsonItem.Info = addFrm.MarkInfo;
                    jsonItem.Lat = addFrm.Lat;
                    jsonItem.Lng = addFrm.Lng;
                    jsonItem.TagID = addFrm.Tags;
                    // MarkInfo is saved both as Info and as Address, and ModifyJsonData stores
                    // Address under DeviceName, so the next LoadJsonData shows this text as the
                    // tooltip.
                    jsonItem.Address = addFrm.MarkInfo;
                    jsonItem.MarkIcon = addFrm.MarkImageIndex;
                    jsonItem.MarkIconFilePath = addFrm.MarkImageFilePath;
                    ModifyJsonData(jsonItem);
                }
            }
        }

        private void RefreshMap_Click(object sender, EventArgs e)
        {
            gmap.Refresh();
        }

        /// <summary>
        /// 更改當前Marker的Tooltip顯示方式
        /// </summary>
        private void TooltipModeChanged_Click(object sender, EventArgs e)
        {
            // Acts on the marker saved in CurrentMarkerTag by the last marker click, where -1
            // means none; the tag is reset after one use, so a second pick does nothing until
            // another marker is clicked.
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem == null)
                return;

            int tagId = (int)CurrentMarkerTag;
            if (tagId == -1)
                return;

            // Any item other than On Mouse Over and Always falls through to Never.
            if (menuItem == onMouseOverToolStripMenuItem)
            {
                FindMarker(tagId).ToolTipMode = MarkerTooltipMode.OnMouseOver;
            }
            else if (menuItem == alwaysToolStripMenuItem)
            {
                FindMarker(tagId).ToolTipMode = MarkerTooltipMode.Always;
            }
            else
            {
                FindMarker(tagId).ToolTipMode = MarkerTooltipMode.Never;
            }
            CurrentMarkerTag = -1;
        }

        /// <summary>
        /// Passes the saved tag to the host as MarkerClicked with op 0; if the host's handler
        /// throws, the exception is swallowed and CurrentMarkerTag keeps its value.
        /// </summary>
        private void HmiSettings_Click(object sender, EventArgs e)
        {
            int tagId = (int)CurrentMarkerTag;
            if (tagId == -1)
                return;

            try
            {
                MarkerClicked?.Invoke(tagId, 0);
                CurrentMarkerTag = -1;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as HmiSettings_Click but with op 1 and no try, so an exception from the host's
        /// handler propagates to the caller.
        /// </summary>
        private void MqttSettings_Click(object sender, EventArgs e)
        {
            int tagId = (int)CurrentMarkerTag;
            if (tagId == -1)
                return;

            MarkerClicked?.Invoke(tagId, 1);
            CurrentMarkerTag = -1;
        }

        /// <summary>
        /// Clears the saved tag so later menu picks have no marker to act on.
        /// </summary>
        private void Cancel_Click(object sender, EventArgs e)
        {
            CurrentMarkerTag = -1;
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// The components container owns both context menus, so disposing it disposes them before
        /// the base class disposes the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar, label, map and both context menus and wires their events; Map_Load
        /// is attached to gmap.Load here, which is why markersOverlay exists only after the map
        /// control loads.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SearchTool = new System.Windows.Forms.ToolStrip();
            this.AddressToSearch = new System.Windows.Forms.ToolStripTextBox();
            this.Separator4 = new System.Windows.Forms.ToolStripSeparator();
            this.Areas = new System.Windows.Forms.ToolStripLabel();
            this.Area = new System.Windows.Forms.ToolStripTextBox();
            this.SearchBTN = new System.Windows.Forms.ToolStripButton();
            this.Separator2 = new System.Windows.Forms.ToolStripSeparator();
            this.SearchResults = new System.Windows.Forms.ToolStripComboBox();
            this.Separator3 = new System.Windows.Forms.ToolStripSeparator();
            this.SetMarker = new System.Windows.Forms.ToolStripButton();
            this.ToolBarControl = new System.Windows.Forms.ToolStripButton();
            this.Coordinates = new System.Windows.Forms.Label();
            this.gmap = new GMap.NET.WindowsForms.GMapControl();
            this.RightContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tooltipMode = new System.Windows.Forms.ToolStripMenuItem();
            this.onMouseOverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alwaysToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.neverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hmiSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.mqttSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.cancelMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MarkInfoContextMenu = new MapContextMenus(this.components);
            this.Information = new System.Windows.Forms.ToolStripMenuItem();
            this.Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.Refreshes = new System.Windows.Forms.ToolStripMenuItem();
            this.CancelOp = new System.Windows.Forms.ToolStripMenuItem();
            this.SearchTool.SuspendLayout();
            this.RightContextMenu.SuspendLayout();
            this.MarkInfoContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // SearchTool
            // 
            this.SearchTool.BackColor = System.Drawing.SystemColors.Control;
            this.SearchTool.Dock = System.Windows.Forms.DockStyle.None;
            this.SearchTool.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.SearchTool.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.SearchTool.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AddressToSearch,
            this.Separator4,
            this.Areas,
            this.Area,
            this.SearchBTN,
            this.Separator2,
            this.SearchResults,
            this.Separator3,
            this.SetMarker,
            this.ToolBarControl});
            this.SearchTool.Location = new System.Drawing.Point(0, 10);
            this.SearchTool.MinimumSize = new System.Drawing.Size(0, 32);
            this.SearchTool.Name = "SearchTool";
            this.SearchTool.Size = new System.Drawing.Size(671, 32);
            this.SearchTool.TabIndex = 2;
            this.SearchTool.Visible = false;
            // 
            // AddressToSearch
            // 
            this.AddressToSearch.Name = "AddressToSearch";
            this.AddressToSearch.Size = new System.Drawing.Size(200, 32);
            // 
            // Separator4
            // 
            this.Separator4.Name = "Separator4";
            this.Separator4.Size = new System.Drawing.Size(6, 32);
            // 
            // Areas
            // 
            this.Areas.Name = "Areas";
            this.Areas.Size = new System.Drawing.Size(25, 29);
            this.Areas.Text = "IN:";
            // 
            // Area
            // 
            this.Area.Name = "Area";
            this.Area.Size = new System.Drawing.Size(80, 32);
            this.Area.Text = "上海";
            // 
            // SearchBTN
            // 
            this.SearchBTN.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.SearchBTN.Image = global::ObriNix.Properties.Resources.Search;
            this.SearchBTN.Name = "SearchBTN";
            this.SearchBTN.Size = new System.Drawing.Size(28, 29);
            this.SearchBTN.Click += new System.EventHandler(this.SearchBtn_Click);
            // 
            // Separator2
            // 
            this.Separator2.Name = "Separator2";
            this.Separator2.Size = new System.Drawing.Size(6, 32);
            // 
            // SearchResults
            // 
            this.SearchResults.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SearchResults.Name = "SearchResults";
            this.SearchResults.Size = new System.Drawing.Size(240, 32);
            this.SearchResults.SelectedIndexChanged += new System.EventHandler(this.SearchResult_SelectedIndexChanged);
            // 
            // Separator3
            // 
            this.Separator3.Name = "Separator3";
            this.Separator3.Size = new System.Drawing.Size(6, 32);
            // 
            // SetMarker
            // 
            this.SetMarker.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.SetMarker.Name = "SetMarker";
            this.SetMarker.Size = new System.Drawing.Size(43, 29);
            this.SetMarker.Text = "Mark";
            this.SetMarker.Click += new System.EventHandler(this.SetMarker_Click);
            // 
            // ToolBarControl
            // 
            this.ToolBarControl.AutoToolTip = false;
            this.ToolBarControl.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.ToolBarControl.Image = global::ObriNix.Properties.Resources.left;
            this.ToolBarControl.Name = "ToolBarControl";
            this.ToolBarControl.Size = new System.Drawing.Size(28, 29);
            this.ToolBarControl.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.ToolBarControl.Click += new System.EventHandler(this.ToolBarControl_Click);
            // 
            // Coordinates
            // 
            this.Coordinates.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.Coordinates.Font = new System.Drawing.Font("宋体", 8F);
            this.Coordinates.Location = new System.Drawing.Point(539, 623);
            this.Coordinates.Name = "Coordinates";
            this.Coordinates.Size = new System.Drawing.Size(335, 23);
            this.Coordinates.TabIndex = 3;
            // 
            // gmap
            // 
            this.gmap.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.gmap.Bearing = 0F;
            this.gmap.CanDragMap = true;
            this.gmap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gmap.EmptyTileColor = System.Drawing.Color.Navy;
            this.gmap.GrayScaleMode = false;
            this.gmap.HelperLineOption = GMap.NET.WindowsForms.HelperLineOptions.DontShow;
            this.gmap.LevelsKeepInMemmory = 5;
            this.gmap.Location = new System.Drawing.Point(0, 0);
            this.gmap.MarkersEnabled = true;
            this.gmap.MaxZoom = 18;
            this.gmap.MinZoom = 2;
            this.gmap.MouseWheelZoomEnabled = true;
            this.gmap.MouseWheelZoomType = GMap.NET.MouseWheelZoomType.MousePositionAndCenter;
            this.gmap.Name = "gmap";
            this.gmap.NegativeMode = false;
            this.gmap.PolygonsEnabled = true;
            this.gmap.RetryLoadTile = 0;
            this.gmap.RoutesEnabled = true;
            this.gmap.ScaleMode = GMap.NET.WindowsForms.ScaleModes.Integer;
            this.gmap.SelectedAreaFillColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(65)))), ((int)(((byte)(105)))), ((int)(((byte)(225)))));
            this.gmap.ShowTileGridLines = false;
            this.gmap.Size = new System.Drawing.Size(877, 645);
            this.gmap.TabIndex = 4;
            this.gmap.Zoom = 0D;
            this.gmap.OnMarkerClick += new GMap.NET.WindowsForms.MarkerClick(this.Gmap_OnMarkerClick);
            this.gmap.Load += new System.EventHandler(this.Map_Load);
            this.gmap.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Gmap_MouseMove);
            // 
            // RightContextMenu
            // 
            this.RightContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tooltipMode,
            this.hmiSettings,
            this.mqttSettings,
            this.cancelMenuItem});
            this.RightContextMenu.Name = "MapContextMenu";
            this.RightContextMenu.Size = new System.Drawing.Size(177, 114);
            // 
            // tooltipMode
            // 
            this.tooltipMode.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.onMouseOverToolStripMenuItem,
            this.alwaysToolStripMenuItem,
            this.neverToolStripMenuItem});
            this.tooltipMode.Name = "tooltipMode";
            this.tooltipMode.Size = new System.Drawing.Size(176, 22);
            this.tooltipMode.Text = "Tooltip Mode";
            // 
            // onMouseOverToolStripMenuItem
            // 
            this.onMouseOverToolStripMenuItem.Name = "onMouseOverToolStripMenuItem";
            this.onMouseOverToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            this.onMouseOverToolStripMenuItem.Text = "On Mouse Over";
            this.onMouseOverToolStripMenuItem.Click += new System.EventHandler(this.TooltipModeChanged_Click);
            // 
            // alwaysToolStripMenuItem
            // 
            this.alwaysToolStripMenuItem.Name = "alwaysToolStripMenuItem";
            this.alwaysToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            this.alwaysToolStripMenuItem.Text = "Always";
            this.alwaysToolStripMenuItem.Click += new System.EventHandler(this.TooltipModeChanged_Click);
            // 
            // neverToolStripMenuItem
            // 
            this.neverToolStripMenuItem.Name = "neverToolStripMenuItem";
            this.neverToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            this.neverToolStripMenuItem.Text = "Never";
            this.neverToolStripMenuItem.Click += new System.EventHandler(this.TooltipModeChanged_Click);
            // 
            // hmiSettings
            // 
            this.hmiSettings.Name = "hmiSettings";
            this.hmiSettings.Size = new System.Drawing.Size(176, 22);
            this.hmiSettings.Text = "HMI (Dis)connect";
            this.hmiSettings.Click += new System.EventHandler(this.HmiSettings_Click);
            // 
            // mqttSettings
            // 
            this.mqttSettings.Name = "mqttSettings";
            this.mqttSettings.Size = new System.Drawing.Size(176, 22);
            this.mqttSettings.Text = "MQTT Settings";
            this.mqttSettings.Click += new System.EventHandler(this.MqttSettings_Click);
            // 
            // cancelMenuItem
            // 
            this.cancelMenuItem.Name = "cancelMenuItem";
            this.cancelMenuItem.Size = new System.Drawing.Size(176, 22);
            this.cancelMenuItem.Text = "Cancel";
            this.cancelMenuItem.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // MarkInfoContextMenu
            // 
            this.MarkInfoContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Information,
            this.Delete,
            this.Refreshes,
            this.CancelOp});
            this.MarkInfoContextMenu.Name = "MenuStings";
            this.MarkInfoContextMenu.Size = new System.Drawing.Size(69, 92);
            this.MarkInfoContextMenu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.MenuItems_Click);
            // 
            // Information
            // 
            this.Information.Name = "Information";
            this.Information.Size = new System.Drawing.Size(68, 22);
            // 
            // Delete
            // 
            this.Delete.Name = "Delete";
            this.Delete.Size = new System.Drawing.Size(68, 22);
            // 
            // Refreshes
            // 
            this.Refreshes.Name = "Refreshes";
            this.Refreshes.Size = new System.Drawing.Size(68, 22);
            // 
            // CancelOp
            // 
            this.CancelOp.Name = "CancelOp";
            this.CancelOp.Size = new System.Drawing.Size(68, 22);
            // 
            // GMapActiveXCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.SearchTool);
            this.Controls.Add(this.Coordinates);
            this.Controls.Add(this.gmap);
            this.Name = "GMapActiveXCtrl";
            this.Size = new System.Drawing.Size(877, 645);
            this.SearchTool.ResumeLayout(false);
            this.SearchTool.PerformLayout();
            this.RightContextMenu.ResumeLayout(false);
            this.MarkInfoContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Modal dialog that picks one free tag from m_MarkerDic, edits its coordinates and text,
        /// and chooses an icon colour or an image file; the caller reads Tags, Lat, Lng, MarkInfo
        /// and the icon properties after ShowDialog returns OK.
        /// </summary>
        private class AddMarkerFrm : Form
        {
            #region Private Variables      
            /// <summary>
            /// Static so the caller can set it before construction; InitializeComponent reads it
            /// for label texts and MarkerFromFile for the file dialog's title and filter.
            /// </summary>
            public static uint LanguageSetting = (uint)Language.SIMPLECHINESE;
            public double Lat;
            public double Lng;
            /// <summary>
            /// Holds a Bitmap copied from the chosen image file, so the file itself is not kept
            /// open.
            /// </summary>
            public Image MarkerImg;

            private System.ComponentModel.IContainer components;
            private System.Windows.Forms.Panel panels;
            private System.Windows.Forms.TextBox txtBox;
            private System.Windows.Forms.Label Details;
            private System.Windows.Forms.ComboBox tags;
            private System.Windows.Forms.Label NewTag;
            private System.Windows.Forms.Button Ok;
            private System.Windows.Forms.Label States;
            private System.Windows.Forms.ComboBox StateCbox;
            private System.Windows.Forms.Button Cancel;
            private System.Windows.Forms.TextBox lngs;
            private System.Windows.Forms.Label Longitude;
            private System.Windows.Forms.TextBox lats;
            private System.Windows.Forms.Label Latitude;
            #endregion

            #region Construct Functions
            /// <summary>
            /// Leaves Lat and Lng at 0 while the coordinate boxes keep their preset texts until
            /// Ok_Click parses them.
            /// </summary>
            public AddMarkerFrm()
            {
                InitializeComponent();
                // Setting None after InitializeComponent overrides the FixedDialog border set
                // there, so the window has no title bar and is moved by dragging the panel.
                FormBorderStyle = FormBorderStyle.None;
                BackColor = Color.LightGray;
                InitTagsList();
                if (tags.Items.Count < 1)
                {
                    Ok.Enabled = false;
                }
            }

            public AddMarkerFrm(double lat, double lng)
            {
                InitializeComponent();
                FormBorderStyle = FormBorderStyle.None;
                BackColor = Color.LightGray;

                // The coordinates are shown with culture-dependent ToString, and Ok_Click parses
                // them back with the same culture.
                Lat = lat;
                Lng = lng;
                lats.Text = Lat.ToString();
                lngs.Text = Lng.ToString();

                InitTagsList();
                if (tags.Items.Count < 1)
                {
                    Ok.Enabled = false;
                }
            }

            #endregion

            #region Properties

            /// <summary>
            /// Parsed from the combo box text each time it is read; an empty text would make
            /// int.Parse throw, but with an empty list OK is disabled, so the caller only reads
            /// this after a tag was selectable.
            /// </summary>
            public int Tags
            {
                get { return int.Parse(this.tags.Text); }      //取走文本框中的值
                private set { this.tags.SelectedText = value.ToString(); }
            }

            /// <summary>
            /// 0 to 3 follow the StateCbox order Blue, Yello, Red, Green, and 4 means an image
            /// file; this is the value saved as MarkIcon.
            /// </summary>
            public int MarkImageIndex { get; private set; }

            public string MarkImageFilePath { get; private set; }

            public String MarkInfo { get; private set; }
            #endregion

            #region Window_Events

            /// <summary>
            /// Collects the results before closing, and the button's DialogResult.OK is what
            /// ShowDialog returns. A coordinate box that does not parse sets that field to 0, so
            /// "abc" as latitude gives Lat 0.
            /// </summary>
            private void Ok_Click(Object sender, EventArgs e)
            {
                this.MarkInfo = txtBox.Text;
                this.MarkImageIndex = this.StateCbox.SelectedIndex;
                double.TryParse(this.lats.Text, out this.Lat);
                double.TryParse(this.lngs.Text, out this.Lng);
                this.Close();
            }

            /// <summary>
            /// Offers only tags whose m_MarkerDic entry is not initialized, such as markers deleted
            /// through the context menu, in the dictionary's enumeration order, and preselects the
            /// first.
            /// </summary>
            private void InitTagsList()
            {
                tags.Items.Clear();
                foreach (var tagId in m_MarkerDic.Keys)
                {
                    if (m_MarkerDic[tagId].Initialized == false)
                    {
                        this.tags.Items.Add(tagId);
                    }
                }
                if (tags.Items.Count > 0)
                {
                    tags.SelectedIndex = 0;
                }
            }

            private void Cancel_Click(Object sender, EventArgs e)
            {
                this.Close();
            }

            /// <summary>
            /// Runs on every StateCbox change but acts only for index 4; cancelling the file dialog
            /// resets the selection to 0, which raises this handler again and returns at once.
            /// </summary>
            private void MarkerFromFile(Object sender, EventArgs e)
            {
                if (StateCbox.SelectedIndex != 4)
                {
                    return;
                }

                OpenFileDialog dlg = new OpenFileDialog();
                switch (LanguageSetting)
                {
                    case (uint)Language.ENGLISH:
                        dlg.Title = "Please Select an Image File";
                        dlg.Filter = "Image File|*.bmp;*.jpg;*.jpeg;*.gif;*.png";
                        break;

                    case (uint)Language.SIMPLECHINESE:
                        dlg.Title = "选择图片文件";
                        dlg.Filter = "图片文件|*.bmp;*.jpg;*.jpeg;*.gif;*.png";
                        break;

                    case (uint)Language.TRADITIONALCHINESE:
                        dlg.Title = "選擇圖像文件";
                        dlg.Filter = "圖像文件|*.bmp;*.jpg;*.jpeg;*.gif;*.png";
                        break;
                    default:
                        dlg.Title = "Please Select an Image File";
                        dlg.Filter = "Image File|*.bmp;*.jpg;*.jpeg;*.gif;*.png";
                        break;
                }
                dlg.RestoreDirectory = true;
                dlg.FilterIndex = 1;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // The loaded image is disposed after being copied into a new Bitmap, so the
                    // chosen file is not left locked.
                    using (Image file = Image.FromFile(dlg.FileName))
                        this.MarkerImg = new Bitmap(file);
                    this.MarkImageIndex = 4;
                    this.MarkImageFilePath = dlg.FileName;
                }
                else
                {
                    StateCbox.SelectedIndex = 0;
                    this.MarkImageIndex = 0;
                }
            }

            private void Panels_MouseDown(object sender, MouseEventArgs e)
            {
                // Only the left button starts the move; other buttons leave the panel's normal
                // handling alone.
                if (e.Button == MouseButtons.Left)
                {
                    ReleaseCapture();
                    SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                }
            }

            #endregion

            #region Windows Form Designer generated code

            protected override void Dispose(bool disposing)
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Label texts are chosen from LanguageSetting while the controls are built, so
            /// changing it later does not relabel a dialog that already exists.
            /// </summary>
            private void InitializeComponent()
            {
                this.panels = new System.Windows.Forms.Panel();
                this.lngs = new System.Windows.Forms.TextBox();
                this.Longitude = new System.Windows.Forms.Label();
                this.lats = new System.Windows.Forms.TextBox();
                this.Latitude = new System.Windows.Forms.Label();
                this.StateCbox = new System.Windows.Forms.ComboBox();
                this.States = new System.Windows.Forms.Label();
                this.Cancel = new System.Windows.Forms.Button();
                this.Ok = new System.Windows.Forms.Button();
                this.txtBox = new System.Windows.Forms.TextBox();
                this.Details = new System.Windows.Forms.Label();
                this.tags = new System.Windows.Forms.ComboBox();
                this.NewTag = new System.Windows.Forms.Label();
                this.panels.SuspendLayout();
                this.SuspendLayout();
                // 
                // panels
                // 
                this.panels.Controls.Add(this.lngs);
                this.panels.Controls.Add(this.Longitude);
                this.panels.Controls.Add(this.lats);
                this.panels.Controls.Add(this.Latitude);
                this.panels.Controls.Add(this.StateCbox);
                this.panels.Controls.Add(this.States);
                this.panels.Controls.Add(this.Cancel);
                this.panels.Controls.Add(this.Ok);
                this.panels.Controls.Add(this.txtBox);
                this.panels.Controls.Add(this.Details);
                this.panels.Controls.Add(this.tags);
                this.panels.Controls.Add(this.NewTag);
                this.panels.Dock = System.Windows.Forms.DockStyle.Fill;
                this.panels.Location = new System.Drawing.Point(0, 0);
                this.panels.Name = "panel1";
                this.panels.Size = new System.Drawing.Size(370, 207);
                this.panels.TabIndex = 0;
                this.panels.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Panels_MouseDown);
                // 
                // lngs
                // 
                this.lngs.Location = new System.Drawing.Point(240, 82);
                this.lngs.Name = "lngs";
                this.lngs.Size = new System.Drawing.Size(100, 21);
                this.lngs.TabIndex = 8;
                this.lngs.Text = "121.499809";
                // 
                // Longitude
                // 
                this.Longitude.AutoSize = true;
                this.Longitude.Location = new System.Drawing.Point(198, 85);
                this.Longitude.Name = "Longitude";
                this.Longitude.Size = new System.Drawing.Size(29, 12);
                this.Longitude.TabIndex = 7;
                switch (LanguageSetting)
                {
                    case (uint)Language.ENGLISH:
                        this.Longitude.Text = "Lng:";
                        break;
                    case (uint)Language.SIMPLECHINESE:
                        this.Longitude.Text = "经度:";
                        break;
                    case (uint)Language.TRADITIONALCHINESE:
                        this.Longitude.Text = "經度:";
                        break;
                    default:
                        this.Longitude.Text = "Lng:";
                        break;
                }
                // 
                // lats
                // 
                this.lats.Location = new System.Drawing.Point(240, 42);
                this.lats.Name = "lats";
                this.lats.Size = new System.Drawing.Size(100, 21);
                this.lats.TabIndex = 8;
                this.lats.Text = "31.239666";
                // 
                // Latitude
                // 
                this.Latitude.AutoSize = true;
                this.Latitude.Location = new System.Drawing.Point(198, 45);
                this.Latitude.Name = "Latitude";
                this.Latitude.Size = new System.Drawing.Size(29, 12);
                this.Latitude.TabIndex = 7;
                switch (LanguageSetting)
                {
                    case (uint)Language.ENGLISH:
                        this.Latitude.Text = "Lat:";
                        break;
                    case (uint)Language.SIMPLECHINESE:
                        this.Latitude.Text = "纬度:";
                        break;
                    case (uint)Language.TRADITIONALCHINESE:
                        this.Latitude.Text = "緯度:";
                        break;
                    default:
                        this.Latitude.Text = "Lat:";
                        break;
                }
                // 
                // StateCbox
                // 
                this.StateCbox.FormattingEnabled = true;
                this.StateCbox.Items.AddRange(new object[] {
                "Blue",
                "Yello",
                "Red",
                "Green",
                "From File"});
                this.StateCbox.Location = new System.Drawing.Point(77, 82);
                this.StateCbox.Name = "stateCbox";
                this.StateCbox.Size = new System.Drawing.Size(100, 20);
                this.StateCbox.TabIndex = 6;
                this.StateCbox.Text = "Blue";
                this.StateCbox.SelectedIndexChanged += new System.EventHandler(this.MarkerFromFile);
                // 
                // States
                // 
                this.States.AutoSize = true;
                this.States.Location = new System.Drawing.Point(24, 85);
                this.States.Name = "States";
                this.States.Size = new System.Drawing.Size(47, 12);
                this.States.TabIndex = 5;
                switch (LanguageSetting)
                {
                    case (uint)Language.ENGLISH:
                        this.States.Text = "States:";
                        break;
                    case (uint)Language.SIMPLECHINESE:
                        this.States.Text = "状态:";
                        break;
                    case (uint)Language.TRADITIONALCHINESE:
                        this.States.Text = "狀態:";
                        break;
                    default:
                        this.States.Text = "States:";
                        break;
                }
                // 
                // Cancel
                // 
                this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.Cancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
                this.Cancel.Location = new System.Drawing.Point(77, 202);
                this.Cancel.Name = "cancel";
                this.Cancel.Size = new System.Drawing.Size(75, 23);
                this.Cancel.TabIndex = 4;
                this.Cancel.Text = "Cancel";
                this.Cancel.UseVisualStyleBackColor = true;
                this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
                // 
                // Ok
                // 
                this.Ok.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Ok.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
                this.Ok.Location = new System.Drawing.Point(264, 202);
                this.Ok.Name = "Ok";
                this.Ok.Size = new System.Drawing.Size(75, 23);
                this.Ok.TabIndex = 4;
                this.Ok.Text = "Ok";
                this.Ok.UseVisualStyleBackColor = true;
                this.Ok.Click += new System.EventHandler(this.Ok_Click);
                // 
                // txtBox
                // 
                this.txtBox.Location = new System.Drawing.Point(77, 122);
                this.txtBox.Multiline = true;
                this.txtBox.Name = "txtBox";
                this.txtBox.Size = new System.Drawing.Size(263, 70);
                this.txtBox.TabIndex = 3;
                this.txtBox.Text = "Name...";
                // 
                // Details
                // 
                this.Details.AutoSize = true;
                this.Details.Location = new System.Drawing.Point(24, 125);
                this.Details.Name = "Details";
                this.Details.Size = new System.Drawing.Size(35, 12);
                this.Details.TabIndex = 2;
                switch (LanguageSetting)
                {
                    case (uint)Language.ENGLISH:
                        this.Details.Text = "Details:";
                        break;
                    case (uint)Language.SIMPLECHINESE:
                        this.Details.Text = "详细信息";
                        break;
                    case (uint)Language.TRADITIONALCHINESE:
                        this.Details.Text = "詳細信息";
                        break;
                    default:
                        this.Details.Text = "Details:";
                        break;
                }
                // 
                // tags
                // 
                this.tags.Location = new System.Drawing.Point(77, 42);
                this.tags.Name = "tags";
                this.tags.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                this.tags.Size = new System.Drawing.Size(100, 21);
                this.tags.TabIndex = 1;
                // 
                // NewTag
                // 
                this.NewTag.AutoSize = true;
                this.NewTag.Location = new System.Drawing.Point(24, 45);
                this.NewTag.Name = "NewTag";
                this.NewTag.Size = new System.Drawing.Size(29, 12);
                this.NewTag.TabIndex = 0;
                switch (LanguageSetting)
                {
                    case (uint)Language.ENGLISH:
                        this.NewTag.Text = "Tag:";
                        break;
                    case (uint)Language.SIMPLECHINESE:
                        this.NewTag.Text = "编号：";
                        break;
                    case (uint)Language.TRADITIONALCHINESE:
                        this.NewTag.Text = "編號：";
                        break;
                    default:
                        this.NewTag.Text = "Tag:";
                        break;
                }
                // 
                // AddMarkerFrm
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(370, 230);
                this.Controls.Add(this.panels);
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.Name = "AddMarkerFrm";
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                this.Text = "AddMarker";
                this.panels.ResumeLayout(false);
                this.panels.PerformLayout();
                this.ResumeLayout(false);
            }

            #endregion
        }

        /// <summary>
        /// Read-only text window opened by ShowMessage; its text is set through the write-only
        /// InfosString property after construction.
        /// </summary>
        private class InfosForm : Form
        {
            private System.ComponentModel.IContainer components;
            private System.Windows.Forms.Panel msgPanel;
            private System.Windows.Forms.RichTextBox msgBox;

            #region Xaml_Initialized

            public InfosForm()
            {
                this.InitializeComponent();
                // Reading Handle creates the window handle early, so SetForegroundWindow has a
                // window to act on before the form is shown.
                SetForegroundWindow(this.Handle);
            }
            #endregion

            #region Windows Form Designer generated code

            protected override void Dispose(bool disposing)
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }

            private void InitializeComponent()
            {
                this.msgPanel = new System.Windows.Forms.Panel();
                this.msgBox = new System.Windows.Forms.RichTextBox();
                this.msgPanel.SuspendLayout();
                this.SuspendLayout();
                // 
                // msgPanel
                // 
                this.msgPanel.AutoScroll = true;
                this.msgPanel.Controls.Add(this.msgBox);
                this.msgPanel.Dock = System.Windows.Forms.DockStyle.Fill;
                this.msgPanel.Location = new System.Drawing.Point(0, 0);
                this.msgPanel.Name = "msgPanel";
                this.msgPanel.Size = new System.Drawing.Size(250, 200);
                this.msgPanel.TabIndex = 0;
                // 
                // msgBox
                // 
                this.msgBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this.msgBox.Dock = System.Windows.Forms.DockStyle.Fill;
                this.msgBox.Location = new System.Drawing.Point(0, 0);
                this.msgBox.Name = "msgBox";
                this.msgBox.ReadOnly = true;
                this.msgBox.Size = new System.Drawing.Size(250, 200);
                this.msgBox.TabIndex = 0;
                this.msgBox.Text = "";
                this.msgBox.BackColor = System.Drawing.Color.White;
                this.msgBox.ForeColor = System.Drawing.Color.MidnightBlue;
                // 
                // InfosForm
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(260, 200);
                this.Controls.Add(this.msgPanel);
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
                this.Name = "InfosForm";
                this.Text = "Infos";
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                this.msgPanel.ResumeLayout(false);
                this.ResumeLayout(false);
            }

            #endregion

            #region Window_Events
            private void InfosForm_LostFocus(Object sender, EventArgs e)
            {
                this.Close();
            }

            private void InfosForm_Leave(Object sender, EventArgs e)
            {
                this.Close();
            }

            /// <summary>
            /// Write-only: it replaces the whole text of the read-only box, and no getter exists to
            /// read it back.
            /// </summary>
            public string InfosString
            {
                set { this.msgBox.Text = value; }
            }
            #endregion
        }
    }
}
