/*
 * Sets up the main window, its SDK connections and its shared state. The constructor initialises
 * the driver and both SDKs, then creates the window handle and the native callback delegates.
 * Window_Loaded registers the audio event callback, the tray, the hot key and the HID callback,
 * and builds the console list and canvas. Window_Closing undoes those registrations and shuts the
 * application down. Native audio events enter through EventCallbackDispatcher, which converts the
 * data array and queues the matching FnPtr delegate on the UI thread.
 */
using Cmedia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using TordaVan.Driver;
using TordaVan.Helpers;
using static Cmedia.XearSDK;

namespace TordaVan
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Tray icon; its resume request restores the hidden window and its close request closes
        /// it.
        /// </summary>
        SystemTray _systemTray;
        /// <summary>
        /// Set by the -s argument; Window_Loaded then hides the window once set-up is done.
        /// </summary>
        private bool isSilent;

        #region Flags & Var
        /// <summary>
        /// Created only when the driver's saved hot-key setting is on, so Window_Closing checks it
        /// for null.
        /// </summary>
        Keyboard.RegisterHotKeyHelper registerHotKeyHelper;
        /// <summary>
        /// Window handle created in the constructor. It is used to register the hot key and is
        /// passed as userData for HID callbacks, where a zero value makes HIDeventCallback ignore
        /// the data.
        /// </summary>
        IntPtr hWnd = IntPtr.Zero;

        /// <summary>
        /// Window widths in pixels that AutoSize picks from according to the number of shown
        /// consoles.
        /// </summary>
        private const int FullSize = 1366;  // For 4-5 Line
        private const int TripleSize = 1042;// For 3   Line
        private const int DualSize = 730;   // For 2   Line
        #endregion

        /// <summary>
        /// Last button state seen in 5-byte HID reports; a press fires only after Released or None.
        /// </summary>
        private enum ButtonState { None, Pressed, Released };

        /// <summary>
        /// Effect-property changes waiting for the profile check; pairs are added on the UI thread
        /// and read when profileChangedDebouncer fires.
        /// </summary>
        List<(Guid, string)> propertyChangedList = new List<(Guid, string)>();

        /// <summary>
        /// Property names whose change events OnEffectValueChanged drops before any logging or
        /// profile check.
        /// </summary>
        List<string> IgnorePropertyList = new List<string>()
        {
            "HeadTracking_OrientationYaw",
            "HeadTracking_OrientationPitch",
            "HeadTracking_OrientationRoll",

            "SS_LF_ANGLE",
            "SS_RF_ANGLE",
            "SS_LS_ANGLE",
            "SS_RS_ANGLE",
            "SS_LB_ANGLE",
            "SS_RB_ANGLE",

            "SS_C_ANGLE",
            "SS_LFE_ANGLE",
            "SS_LF_DIST",
            "SS_RF_DIST",

            "SS_LS_DIST",
            "SS_RS_DIST",
            "SS_LB_DIST",
            "SS_RB_DIST",

            "SS_C_DIST",
            "SS_LFE_DIST",

        };

        /// <summary>
        /// First report byte that sends a HID report to OnHID_PropertyChanged with its second byte.
        /// </summary>
        private const byte reportID_XearHID = 0xED;
        private const byte reportID_XSH = 0x02;

        /// <summary>
        /// htReportID marks head-tracking reports; for those, the second byte is compared with the
        /// command, battery and coordinate values below.
        /// </summary>
        private const byte htReportID = 0x55;
        private const byte htCommandID = 0x6F;
        private const byte htBatteryID = 0x65;
        private const byte htCoordinateQ4 = 0x87;
        private const byte htCoordinateRAW = 0x88;

        private ButtonState _lastState = ButtonState.None;

        /// <summary>
        /// Non-null only while ShowDialog is running in OpenSubWindow.
        /// </summary>
        private ControlWindow.SubWindow subWindow;
        /// <summary>
        /// Targets that EventCallbackDispatcher invokes on the UI thread for each callback type; a
        /// null target means the event is ignored.
        /// </summary>
        FuncPtrDeviceState FnPtrDevState;
        FuncPtrDefaultDevice FnPtrDefaultDev;
        FuncPtrDefaultFormat FnPtrDefaultFmt;
        FuncPtrDeviceVolume FnPtrDevVol;
        FuncPtrEffectValue FnPtrEffectVal;
        FuncPtrAudioSession FnPtrAudSes;
        FuncPtrForegroundProcessInfo FnPtrForegndInfo;
        /// <summary>
        /// Set and cleared by sub window content through RegisterEventRefresh and
        /// RegisterEventRefreshEffect.
        /// </summary>
        FuncPtrRefresh FnPtrRefresh;
        FuncPtrRefreshEffect FnPtrRefreshEffect;

        /// <summary>
        /// Delegates handed to native code are held in readonly fields for the window's lifetime,
        /// which keeps them reachable while native code holds pointers to them.
        /// </summary>
        readonly CmFuncPtrCallback EventCallbackFuncPtr;
        readonly HIDSDK.fp_NotifyEventHIDData HIDEventCallbackFuncPtr;

        /// <summary>
        /// Timers are created on demand by the debouncer methods and set to null when they fire, so
        /// a null field means no debounce is pending.
        /// </summary>
        System.Timers.Timer deviceChangedDebouncer;
        /// <summary>Device events arrive on pool threads; this keeps them to one timer.</summary>
        readonly object deviceChangedDebouncerLock = new object();
        System.Timers.Timer defaultDeviceDebouncer;

        System.Timers.Timer profileChangedDebouncer;


        /// <summary>
        /// Delegate types matching each callback's data: device state carries a state value, effect
        /// value a property name, and foreground a ProcessInfo.
        /// </summary>
        public delegate void FuncPtrDeviceState(Guid audEndptUID, CmDeviceState state);
        public delegate void FuncPtrDefaultDevice(Guid audEndptUID);
        public delegate void FuncPtrDefaultFormat(Guid audEndptUID);
        public delegate void FuncPtrDeviceVolume(Guid audEndptUID);
        public delegate void FuncPtrEffectValue(Guid audEndptUID, string prop);
        public delegate void FuncPtrAudioSession(Guid audEndptUID);
        public delegate void FuncPtrForegroundProcessInfo(ProcessInfo info);
        public delegate void FuncPtrRefresh();
        public delegate void FuncPtrRefreshEffect(string prop);


        /// <summary>
        /// Order matters here: the driver singleton exists before the SDKs start, and the window
        /// handle must exist before InitHIDDevice passes it as userData.
        /// </summary>
        public MainWindow()
        {
            // If either SDK fails to initialise, a message box is shown, Close is called and the
            // constructor stops there; the application does not show a closed window.
            InitializeComponent();

            // The title comes from the entry assembly's AssemblyTitle attribute, or is null if
            // that attribute is absent.
            this.Title = (Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false).OfType<AssemblyTitleAttribute>().FirstOrDefault())?.Title;

            // DriverInstance initial
            _ = DriverInstance.getInstance();

            if (!XearSDK.Initialize(out CmErr err))
            {
                MessageBox.Show("SDK Initial fail!", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
                return;
            }

            if(!DriverInstance.getInstance().HIDSDKInit())
            {
                MessageBox.Show("HIDSDK Initial fail!", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
                return;
            }

            // EnsureHandle creates the Win32 window before it is shown, so hWnd is valid for
            // hot-key and HID registration in Window_Loaded.
            var helper = new WindowInteropHelper(Window.GetWindow(this));
            hWnd = helper.EnsureHandle();

            EventCallbackFuncPtr = new CmFuncPtrCallback(EventCallbackDispatcher);
            HIDEventCallbackFuncPtr = new HIDSDK.fp_NotifyEventHIDData(HIDeventCallback);

            // isSilent is read only later, in Window_Loaded, and the log level affects only
            // logging after this point.
            LaunchArguments();
        }

        /// <summary>
        /// Runs once the window has loaded. The device list, HID callback, console list and canvas
        /// are built in the same order as after a device change.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LogHelper.Trace("Begin");

            DriverInstance.getInstance().ActivateGUIDLicense();

            CmErr tmp;
            // Gives the SDK EventCallbackFuncPtr and the window handle; the handle comes back as
            // usrDat in EventCallbackDispatcher.
            XearSDK.SetEventSettings(CreateEventSettings(doReg: true), out tmp);


            // Until this runs the FnPtr targets are null, so events dispatched earlier do nothing.
            RegisterCallbackFunction();

            _systemTray = new SystemTray();
            _systemTray.ResumeWindowRequested += () =>
            {
                WindowState = WindowState.Normal;
                Show();
                Activate();
            };
            _systemTray.CloseWindowRequested += () =>
            {
                Close();
            };

            if (DriverInstance.getInstance().LoadHotKey())
            {
                registerHotKeyHelper = new Keyboard.RegisterHotKeyHelper();
                registerHotKeyHelper.RegisterHotKey(hWnd);
            }

            DriverInstance.getInstance().RebuildAllDeviceList();
            
            InitHIDDevice();

            RebuildEndpointConsoleList();
            RefreshCanvas();

            InitGuideControl();

            RefreshProfileButton();

            // A silent start hides the window only after everything has been built, leaving the
            // tray as the way to bring it back.
            if (isSilent)
            {
                Hide();
            }
            LogHelper.Trace("End");
        }

        /// <summary>
        /// Undoes set-up in turn: hot key, audio event callback, HID callback, XearSDK, HID SDK and
        /// tray. It ends by shutting the application down, so closing this window ends the process.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Console.WriteLine("MainWindow: Window_Closing()");

            // HotKey
            if ( registerHotKeyHelper != null )
            {
                registerHotKeyHelper.UnregisterHotKey(hWnd);
            }

            // Un-registered callback function.
            CmErr tmp;
            XearSDK.SetEventSettings(CreateEventSettings(doReg: false), out tmp);

            // Clears the HID callback by passing a null callback and zero user data.
            DriverInstance.getInstance().SetHIDEventCallbackValue(new HIDSDK.CmValueEventCallbackHIDRemovalArrival
            {
                callback = null,
                userData = IntPtr.Zero,
            });

            XearSDK.Deinitialize(out tmp);

            DriverInstance.getInstance().HIDSDKUninit();

            _systemTray?.Dispose();

            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Recognises -s, in any case, for a silent start, and -log:&lt;level&gt;, where the level
        /// is parsed case-insensitively as a LogHelper.LogLevel name. An invalid level only logs a
        /// warning. Other arguments, including the executable path that GetCommandLineArgs returns
        /// first, are ignored.
        /// </summary>
        void LaunchArguments()
        {
            string[] args = Environment.GetCommandLineArgs();
            foreach (string arg in args)
            {
                if (arg.Equals("-s", StringComparison.OrdinalIgnoreCase))
                {
                    isSilent = true;
                }
                else if (arg.StartsWith("-log:", StringComparison.OrdinalIgnoreCase))
                {
                    string levelStr = arg.Substring("-log:".Length);
                    if (Enum.TryParse(levelStr, true, out LogHelper.LogLevel level))
                    {
                        LogHelper.CurrentLevel = level;
                        LogHelper.Info($"Log level set to {level}");
                    }
                    else
                    {
                        LogHelper.Warning($"Invalid log level specified: {levelStr}");
                    }
                }
            }
        }

        #region Init
        /// <summary>
        /// Registers HIDEventCallbackFuncPtr with the window handle as userData; it is called at
        /// load and again after each device change.
        /// </summary>
        void InitHIDDevice()
        {
            HIDSDK.CmValueEventCallbackHIDData hidEvent = new HIDSDK.CmValueEventCallbackHIDData
            {
                callback = HIDEventCallbackFuncPtr,
                userData = hWnd,
            };
            DriverInstance.getInstance().RegisterHIDCallBack(callbackValue: hidEvent);
        }

        void InitGuideControl()
        {
            // An app-config value of 1 turns the guide off outright; otherwise the user's saved
            // setting decides.
            if ( DriverInstance.getInstance().configManager.jsonAppConfig.DisableMainGuide == 1 )
            {
                return;
            }

            if (!DriverInstance.getInstance().LoadIsDisableMainGuide())
            {
                UserControls.MainGuideControl guide = new UserControls.MainGuideControl();
                // When the guide asks to be removed, AutoSize runs again so the window can shrink
                // from the full width the guide forces.
                guide.RequestRemoval += (s, e) => {

                    Panel_GuideControl.Children.Remove(s as UserControls.MainGuideControl);
                    AutoSize();

                };

                Panel_GuideControl.Children.Add(guide);
            }
        }
        #endregion

        #region Event Callback

        /// <summary>
        /// Each Register and Unregister pair sets or clears one FnPtr target; registering wraps the
        /// passed delegate's Invoke in a new delegate of the field's type.
        /// </summary>
        public void UnregisterEventDeviceState()
        {
            FnPtrDevState = null;
        }

        public void RegisterEventDeviceState(FuncPtrDeviceState fnPtr)
        {
            FnPtrDevState = new FuncPtrDeviceState(fnPtr.Invoke);
        }

        public void UnregisterEventDefaultDevice()
        {
            FnPtrDefaultDev = null;
        }

        public void RegisterEventDefaultDevice(FuncPtrDefaultDevice fnPtr)
        {
            FnPtrDefaultDev = new FuncPtrDefaultDevice(fnPtr.Invoke);
        }

        public void UnregisterEventDefaultFormat()
        {
            FnPtrDefaultFmt = null;
        }

        public void RegisterEventDefaultFormat(FuncPtrDefaultFormat fnPtr)
        {
            FnPtrDefaultFmt = new FuncPtrDefaultFormat(fnPtr.Invoke);
        }

        public void UnregisterEventDeviceVolume()
        {
            FnPtrDevVol = null;
        }

        public void RegisterEventDeviceVolume(FuncPtrDeviceVolume fnPtr)
        {
            FnPtrDevVol = new FuncPtrDeviceVolume(fnPtr.Invoke);
        }

        public void UnregisterEventEffectValue()
        {
            FnPtrEffectVal = null;
        }

        public void RegisterEventEffectValue(FuncPtrEffectValue fnPtr)
        {
            FnPtrEffectVal = new FuncPtrEffectValue(fnPtr.Invoke);
        }

        public void UnregisterEventAudioSession()
        {
            FnPtrAudSes = null;
        }

        public void RegisterEventAudioSession(FuncPtrAudioSession fnPtr)
        {
            FnPtrAudSes = new FuncPtrAudioSession(fnPtr.Invoke);
        }

        public void DeregisterEventForegroundProcessInfo()
        {
            FnPtrForegndInfo = null;
        }

        public void RegisterEventForegroundProcessInfo(FuncPtrForegroundProcessInfo fnPtr)
        {
            FnPtrForegndInfo = new FuncPtrForegroundProcessInfo(fnPtr.Invoke);
        }

        /// <summary>
        /// Builds the settings for registering, with the callback and window handle, or for
        /// closing, with a null callback and zero user data.
        /// </summary>
        EventSettings CreateEventSettings(bool doReg)
        {
            var evSettings = new EventSettings();

            evSettings.Callback = doReg ? EventCallbackFuncPtr : null;
            evSettings.UserData = doReg ? new WindowInteropHelper(Window.GetWindow(this)).EnsureHandle() : IntPtr.Zero;

            return evSettings;
        }

        /// <summary>
        /// Points every FnPtr target at its handler in the event callback part of this class.
        /// </summary>
        void RegisterCallbackFunction()
        {
            RegisterEventDeviceState(OnDeviceStateChanged);
            RegisterEventDefaultDevice(OnDefaultDeviceChanged);
            RegisterEventDefaultFormat(OnDefaultFormatChanged);
            RegisterEventDeviceVolume(OnDeviceVolumeChanged);
            RegisterEventEffectValue(OnEffectValueChanged);
            RegisterEventAudioSession(OnAudioSessionChanged);
            RegisterEventForegroundProcessInfo(OnForegroundChanged);
        }

        /// <summary>
        /// Entry point for native audio events. usrDat is the window handle from
        /// CreateEventSettings, mapped back to this MainWindow through HwndSource. The call is
        /// dropped when usrDat is zero, does not resolve to a MainWindow, or the data cannot be
        /// converted. Handlers are queued with InvokeAsync, so this returns without waiting for the
        /// UI thread.
        /// </summary>
        void EventCallbackDispatcher(CmCallbackType cbType, Guid audEndptUID, CmDataType datType, int arrLen, IntPtr arrDat, IntPtr usrDat)
        {
            if (usrDat != IntPtr.Zero)
            {
                var hWnd = HwndSource.FromHwnd(usrDat)?.RootVisual;
                var mw = hWnd as MainWindow;

                if (mw is not null)
                {
                    object csArrDat;

                    bool success = XearSDK.ToCSWrappedArray(datType, arrLen, arrDat, out csArrDat);
                    if (success)
                    {
                        Console.WriteLine("EventCallbackDispatcher(): {0}", cbType.ToString());

                        switch (cbType)
                        {
                            case CmCallbackType.CCT_DeviceState:
                                // Device state reads the first int of the converted array; effect
                                // value and foreground take the first string or ProcessInfo
                                // element.
                                mw.Dispatcher.InvokeAsync(() => FnPtrDevState?.Invoke(audEndptUID, (CmDeviceState)((int[])csArrDat)[0]));
                                break;

                            case CmCallbackType.CCT_DefaultDevice:
                                mw.Dispatcher.InvokeAsync(() => FnPtrDefaultDev?.Invoke(audEndptUID));
                                break;

                            case CmCallbackType.CCT_DefaultFormat:
                                mw.Dispatcher.InvokeAsync(() => FnPtrDefaultFmt?.Invoke(audEndptUID));
                                break;

                            case CmCallbackType.CCT_DeviceVolume:
                                mw.Dispatcher.InvokeAsync(() => FnPtrDevVol?.Invoke(audEndptUID));
                                break;

                            case CmCallbackType.CCT_EffectValue:
                                mw.Dispatcher.InvokeAsync(() => FnPtrEffectVal?.Invoke(audEndptUID, ((string[])csArrDat)[0]));
                                break;

                            case CmCallbackType.CCT_AudioSession:
                                mw.Dispatcher.InvokeAsync(() => FnPtrAudSes?.Invoke(audEndptUID));
                                break;

                            case CmCallbackType.CCT_Foreground:
                                mw.Dispatcher.InvokeAsync(() => FnPtrForegndInfo?.Invoke(((ProcessInfo[])csArrDat)[0]));
                                break;

                            // Dynamic lighting events and unlisted types are accepted but not
                            // passed on.
                            case CmCallbackType.CCT_SystemDynamicLighting:
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
