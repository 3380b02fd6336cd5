/*
 * A WPF user control that shows one audio endpoint's console as a draggable card on a canvas
 * inside MainWindow. The constructor hides Border_IsCMDevice for unlicensed devices, and that
 * visibility later decides the gaming border on the panels. Loaded pushes stored driver property
 * values to the device's HID objects and then builds the property panels into their grids.
 * Unloaded empties those grids and detaches the volume-to-balance event. The Refresh methods queue
 * panel updates on the control's dispatcher, and the mouse handlers move the card horizontally,
 * reporting its offset and asking MainWindow to align it on release.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TordaVan.ControlWindow.ContentControl;
using TordaVan.Driver;
using TordaVan.Driver.DeviceInfo;
using TordaVan.UserControls.EndpointControl.PropertyPanel;
using static Cmedia.XearSDK;


namespace TordaVan.UserControls.EndpointControl
{
    /// <summary>
    /// EndpointConsole.xaml 的互動邏輯
    /// </summary>
    public partial class EndpointConsole : UserControl
    {
        /// <summary>
        /// The constructor replaces this initial instance with the one passed in.
        /// </summary>
        JackDeviceInfo _devInfo = new JackDeviceInfo();
        PanelBattery _panelBattery;
        PanelJackInformation _panelJackInformation;
        PanelSession _panelSession;
        PanelVolume _panelVolume;
        PanelPeakMeter _panelPeakMeter;
        PanelEffect _panelEffect;
        PanelBalance _panelBalance;
        PanelMute _panelMute;


        /// <summary>
        /// Looked up on every use, so members using it only work while the control sits in a
        /// MainWindow; casting any other window type throws.
        /// </summary>
        MainWindow MW => (MainWindow)Window.GetWindow(this);

        public JackDeviceInfo devInfo => _devInfo;

        public int orderInCanvas { get; set; }
        public bool isShow { get; set; }

        public EndpointConsole(TordaVan.Driver.DeviceInfo.JackDeviceInfo devInfo)
        {
            _devInfo = devInfo;
            InitializeComponent();

            // Hidden only when string50 is empty and licenseCategoryList has zero or one entries.
            // Hidden rather than Collapsed keeps the border's layout space.
            if (devInfo.string50 == string.Empty && devInfo.licenseCategoryList.Count <= 1) //都沒有License授權
            {
                Border_IsCMDevice.Visibility = Visibility.Hidden;
            }
        }

        private void EndpointConsole_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("EndpointConsole_Loaded:{0} {1}", _devInfo.controllerDisplayName, _devInfo.jackType.ToString());

            // Loaded can fire again after the control is re-added, and each pass builds fresh
            // panels because Unloaded emptied the grids.
            InitHIDEffect();
            InitAllPanel();
        }

        private void EndpointConsole_Unloaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("EndpointConsole_Unloaded:{0} {1}", _devInfo.controllerDisplayName, _devInfo.jackType.ToString());

            UninitAllPanel();
        }

        private void Grid_DragArea_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // isMouseDown is true only between the left-button down and up handlers on the drag
            // area.
            if (isMouseDown)
            {
                Point currentPosition = e.GetPosition(this);

                // leftBorder is where the pointer grabbed the control, so the card keeps that grab
                // point under the cursor. Example: left 200, grabbed at X=30, pointer now at X=45
                // gives a new left of 215.
                double left = Canvas.GetLeft(this) + currentPosition.X - leftBorder;
                Canvas.SetLeft(this, left);
                var tmp = Canvas.GetLeft(this);
                // The offset is measured from the left position saved on mouse down; in the
                // example above MainWindow receives 15.
                MW.OnEndpointConsoleOrderdChanged(this, tmp - startPosition);

                Console.WriteLine(string.Format("MouseMove: {0}", (Canvas.GetLeft(this) - startPosition)));
            }
        }

        private void Button_DeviceRemove_Click(object sender, RoutedEventArgs e)
        {
            // Passes false with this endpoint's UID to MainWindow.ShowDevice.
            MW.ShowDevice(false, devInfo.audEndptUID);
        }

        private void Button_LEDControl_Click(object sender, RoutedEventArgs e)
        {
            var c = new ControlWindow.Content.LEDControl(_devInfo);
            MW.OpenSubWindow(c);
        }

        private void Button_JackSetting_Click(object sender, RoutedEventArgs e)
        {
            var c = new ControlWindow.Content.JackSetting(_devInfo);
            MW.OpenSubWindow(c);
        }

        /// <summary>
        /// Copies each enabled state the SDK reports for this endpoint onto the HID object, sending
        /// each value as a byte (the low 8 bits of the int). The two handles are checked
        /// separately, so a device may get either part, both or neither.
        /// </summary>
        private void InitHIDEffect()
        {
            // 一般功能裝置初始化
            if (devInfo.CMediaHIDObj != IntPtr.Zero)
            {
                var supportedList = DriverInstance.getInstance().GetSupportedList(devInfo.CMediaHIDObj);
                if (supportedList != null && supportedList.Length > 0)
                {
                    foreach (byte i in supportedList)
                    {
                        // 直接跳過
                        switch (i)
                        {
                            case (byte)Cmid_Func.CONLAB_FUNC_NONE:
                                continue;
                            case (byte)CMID_HIDFunctionType.CONLAB_FUNC_SVC_VDE_KEY:
                                continue;
                        }

                        int val = 0;
                        CmErr err;

                        // Every handled case ends with continue; a code not listed here falls
                        // through and nothing is sent for it.
                        switch (i)
                        {
                            case (byte)Cmid_Func.CONLAB_FUNC_SURROUND:          //Sw_Xear_Speaker + FalseHeadphone = bypasshid
                                // The surround state is only sent when the headphone surround
                                // license is present.
                                if (!(_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_XearSurroundHeadphone))) continue; //沒有授權就跳過此功能
                                Cmedia.XearSDK.GetProperty(_devInfo.audEndptUID, "Enable_CONLAB_HPSPK_LFX", out val, out err);

                                DriverInstance.getInstance().SetHIDStatus(devInfo.CMediaHIDObj, "Enable_CONLAB_HPSPK_LFX", (byte)val);
                                continue;
                            case (byte)Cmid_Func.CONLAB_FUNC_AINS:              //103HID
                                // The property depends on string50 and data flow: capture on one
                                // string sends AI_NR_Enable, render on the other sends
                                // AI_Playback_NR_Enable, and any other pair sends nothing. Both
                                // branches still require the AI noise reduction license.
                                if (_devInfo.string50.Equals("6646X1") && _devInfo.dataFlow == CmDataFlow.CDF_Capture) //103G1 只有MIC有模式調整
                                {
                                    if (!(_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_AINoiseReduction))) continue; //沒有授權就跳過此功能
                                    Cmedia.XearSDK.GetProperty(_devInfo.audEndptUID, "AI_NR_Enable", out val, out err);
                                    DriverInstance.getInstance().SetHIDStatus(devInfo.CMediaHIDObj, "AI_NR_Enable", (byte)val);
                                }
                                else if (_devInfo.string50.Equals("CMA196") && _devInfo.dataFlow == CmDataFlow.CDF_Render) //驅動沒有對playback做事，phase3
                                {
                                    if (!(_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_AINoiseReduction))) continue; //沒有授權就跳過此功能

                                    Cmedia.XearSDK.GetProperty(_devInfo.audEndptUID, "AI_Playback_NR_Enable", out val, out err);
                                    DriverInstance.getInstance().SetHIDStatus(devInfo.CMediaHIDObj, "AI_Playback_NR_Enable", (byte)val);
                                }
                                continue;
                            case (byte)CMID_HIDFunctionType.CONLAB_FUNC_HEAD_TRACKING:           //Sw_HeadTracking == 1
                                // Without the head tracking license the HID status is left
                                // untouched.
                                if (_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_HeadTracking))
                                {
                                    Cmedia.XearSDK.GetProperty(_devInfo.audEndptUID, "HeadTracking_Enable", out val, out err);
                                    DriverInstance.getInstance().SetHIDStatus(devInfo.CMediaHIDObj, "HeadTracking_Enable", (byte)val);
                                }
                                continue;
                        }
                    }
                }
            }

            //Speaker Shifter只有在108D CMADC才需要做初始化
            if (devInfo.CMedia108DHIDObj != IntPtr.Zero)
            {
                // Uses the separate 108D handle, not CMediaHIDObj, and only with the Speaker
                // Shifter license.
                if (_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_SpeakerShifter)) //有授權就開啟HID功能
                {
                    int val = 0;
                    Cmedia.XearSDK.GetProperty(_devInfo.audEndptUID, "Enable_SS_LFX", out val, out var err);
                    DriverInstance.getInstance().SetHIDStatus(devInfo.CMedia108DHIDObj, "Enable_SS_LFX", (byte)val);
                }
            }
        }

        /// <summary>
        /// Each panel gets only the device data it needs, then is added as a child of its matching
        /// grid. Panels are recreated on every call, and the fields always point at the latest set.
        /// </summary>
        private void InitAllPanel()
        {
            //電量剩餘
            _panelBattery = new PropertyPanel.PanelBattery(_devInfo.HeadTrackingHIDObj);
            Grid_PanelBattery.Children.Add(_panelBattery);

            //裝置資訊訊息
            _panelJackInformation = new PropertyPanel.PanelJackInformation(_devInfo);
            Grid_PanelJackInformation.Children.Add(_panelJackInformation);

            //此裝置的現有開啟程式
            _panelSession = new PropertyPanel.PanelSession(_devInfo.audEndptUID);
            Grid_PanelSession.Children.Add(_panelSession);

            //音量控制
            _panelVolume = new PropertyPanel.PanelVolume(_devInfo.audEndptUID);
            Grid_PanelVolume.Children.Add(_panelVolume);

            //音量表
            _panelPeakMeter = new PropertyPanel.PanelPeakMeter(_devInfo.dataFlow, _devInfo.channelCount <= 1, _devInfo.audEndptUID);
            Grid_PanelPeakMeter.Children.Add(_panelPeakMeter);

            //音效頁面
            _panelEffect = new PropertyPanel.PanelEffect(_devInfo);
            _panelEffect.HorizontalAlignment = HorizontalAlignment.Right;
            Grid_PanelEffect.Children.Add(_panelEffect);

            //聲道平衡
            _panelBalance = new PropertyPanel.PanelBalance(_devInfo.channelCount, _devInfo.audEndptUID);
            Grid_PanelBalance.Children.Add(_panelBalance);

            //右鍵撥放音種後，控制台的最小化視圖
            _panelVolume.VolMinimizeTriggered += _panelBalance.VolMinimizeTriggered;

            //靜音控制
            _panelMute = new PropertyPanel.PanelMute(_devInfo.dataFlow, _devInfo.audEndptUID);
            Grid_PanelMute.Children.Add(_panelMute);

            //LED Control Button
            if (_devInfo.CMediaLEDObj == IntPtr.Zero) { Button_LEDControl.Visibility = Visibility.Hidden; }

            //CM設備
            var isGaming = Border_IsCMDevice.Visibility == Visibility.Visible;
            _panelSession.ShowGamingBorder(isGaming);
            _panelEffect.ShowGamingBorder(isGaming);
            _panelBalance.ShowGamingBorder(isGaming);
            _panelVolume.ShowGamingBorder(isGaming);
        }

        /// <summary>
        /// Removes the panels from the visual tree but leaves the fields set, so Refresh calls made
        /// after unload still reach the detached panels.
        /// </summary>
        private void UninitAllPanel()
        {
            Grid_PanelBattery.Children.Clear();

            Grid_PanelJackInformation.Children.Clear();

            Grid_PanelSession.Children.Clear();

            Grid_PanelVolume.Children.Clear();

            Grid_PanelPeakMeter.Children.Clear();

            Grid_PanelEffect.Children.Clear();

            // Detaching before the grid is cleared relies on both fields still holding the panels
            // from the last InitAllPanel.
            _panelVolume.VolMinimizeTriggered -= _panelBalance.VolMinimizeTriggered;
            Grid_PanelBalance.Children.Clear();

            Grid_PanelMute.Children.Clear();
        }

        /// <summary>
        /// The update is queued on the control's dispatcher, so the panel is touched on the UI
        /// thread whatever thread calls this. Before the first Loaded the field is null and the
        /// call does nothing; the other Refresh methods follow the same pattern.
        /// </summary>
        public void RefreshPanelBattery(int percentage, int chargingState)
        {
            if (_panelBattery != null)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    _panelBattery.UpdateUI(percentage, chargingState);
                });
            }
        }

        public void RefreshPanelJackInformation()
        {
            if (_panelJackInformation != null)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    _panelJackInformation.UpdateUI();
                });
            }
        }

        public void RefreshPanelSession()
        {
            if (_panelSession != null)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    _panelSession.UpdateUI();
                });
            }
        }

        public void RefreshPanelVolume()
        {
            if (_panelVolume != null)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    _panelVolume.UpdateUI();
                });
            }
        }

        public void RefreshPanelMute()
        {
            if (_panelMute != null)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    _panelMute.UpdateUI();
                });
            }
        }

        public void RefreshPanelEffect(string propName)
        {
            if (_panelEffect != null)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    _panelEffect.UpdateUI(propName);
                });
            }
        }

        public void RefreshLang()
        {
            if (_panelEffect != null)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    _panelEffect.RefreshLang();
                });
            }
        }

        /// <summary>
        /// Drag state shared by the three mouse handlers. startPosition is the canvas left at mouse
        /// down, and leftBorder is the grab offset inside the control.
        /// </summary>
        bool isMouseDown = false;
        double startPosition;
        int leftBorder;

        /// <summary>
        /// Capturing the mouse keeps move events arriving while the pointer leaves the drag grid.
        /// The Z index of 1 draws the dragged card above its siblings until release resets it to 0.
        /// </summary>
        private void Grid_DragArea_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as Grid).CaptureMouse();
            startPosition = Canvas.GetLeft(this);
            Console.WriteLine(string.Format("startPosition: X:{0}", startPosition));
            Panel.SetZIndex(this, 1);

            // Rounded to a whole pixel, so the grab offset can be off by up to half a pixel.
            leftBorder = Convert.ToInt32(e.GetPosition(this).X);

            // MainWindow is notified before isMouseDown turns true, so no move is handled until it
            // has reacted.
            MW.OnEndpointConsoleMoved();
            isMouseDown = true;
        }

        private void Grid_DragArea_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isMouseDown = false;
            (sender as Grid).ReleaseMouseCapture();
            Panel.SetZIndex(this, 0);

            // Called after capture is released and the Z index is reset, letting MainWindow
            // reposition the card after a drag.
            MW.AlignConsole();
        }
    }
}
