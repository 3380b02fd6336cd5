/*
 * Receives audio SDK and foreground-process events that EventCallbackDispatcher has queued on the
 * UI thread. It passes them on to the endpoint consoles, the open sub window and the profile
 * button. Device-state, default-device and effect-value events go through 500 ms one-shot timers,
 * so a burst of events leads to one action after the last event. A device change ends in
 * AudioEndpointRemovalArrivalCallback, which rebuilds the driver's device list, HID registration,
 * console list and canvas in that order. Effect-value changes wait in propertyChangedList and are
 * checked against the active profile when their timer fires.
 */
using Cmedia;
using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using TordaVan.Helpers;
using TordaVan.Driver;
using TordaVan.Driver.Profiles;
using TordaVan.Driver.DeviceInfo;
using TordaVan.UserControls.EndpointControl;
using static Cmedia.XearSDK;

namespace TordaVan
{
    public partial class MainWindow
    {
        /// <summary>
        /// Closes the sub window first if it reports that a device change should close it, then
        /// restarts the device-change timer; the rebuild itself runs later on a timer thread.
        /// </summary>
        async void OnDeviceStateChanged(Guid audEndptUID, CmDeviceState state)
        {
            Console.WriteLine("[OnDeviceStateChanged] audEndptUID: {0}, state: {1}",
                audEndptUID.ToString(), state.ToString());

            CloseSubWindowOnDeviceChange();

            await Task.Run(() =>
            {
                DeviceChangedDebouncer();
            });
        }

        /// <summary>
        /// Restarts the default-device timer, so the icon refresh runs 500 ms after the last such
        /// event.
        /// </summary>
        async void OnDefaultDeviceChanged(Guid audEndptUID)
        {
            Console.WriteLine("[OnDefaultDeviceChanged] audEndptUID: {0}",
                audEndptUID.ToString());

            await Task.Run(() =>
            {
                DefaultDeviceDebouncer();
            });
        }

        /// <summary>
        /// Format changes are not debounced; the sub window's registered refresh is simply queued
        /// on the UI thread.
        /// </summary>
        async void OnDefaultFormatChanged(Guid audEndptUID)
        {
            Console.WriteLine("[OnDefaultFormatChanged] audEndptUID: {0}",
                audEndptUID.ToString());

            await Task.Run(() =>
            {
                RefreshSubWindow();
            });
        }

        /// <summary>
        /// Volume changes refresh the mute and volume panels of the matching console directly,
        /// without a timer.
        /// </summary>
        async void OnDeviceVolumeChanged(Guid audEndptUID)
        {
            Console.WriteLine("[OnDeviceVolumeChanged] audEndptUID: {0}",
                audEndptUID.ToString());

            await Task.Run(() =>
            {
                RefreshEndpointControl(audEndptUID, CmCallbackType.CCT_DeviceVolume);
            });
        }

        /// <summary>
        /// A property that matches an entry of IgnorePropertyList through CompareTo is dropped
        /// before any logging, queueing or refresh.
        /// </summary>
        async void OnEffectValueChanged(Guid audEndptUID, string prop)
        {
            foreach (var ignore in IgnorePropertyList)
            {
                if (prop.CompareTo(ignore) == 0)
                {
                    return;
                }
            }

            Console.WriteLine("[OnEffectValueChanged] audEndptUID: {0}, prop: {1}",
                audEndptUID.ToString(), prop);

            // Records the change for the profile check and restarts its 500 ms timer; the panel
            // and sub window refresh below is not debounced.
            ProfileChangedDebouncer(audEndptUID, prop);

            await Task.Run(() =>
            {
                RefreshEndpointControl(audEndptUID, prop);
                RefreshSubWindow(prop);
            });
        }

        async void OnAudioSessionChanged(Guid audEndptUID)
        {
            Console.WriteLine("[OnAudioSessionChanged] audEndptUID: {0}",
                audEndptUID.ToString());

            await Task.Run(() =>
            {
                RefreshEndpointControl(audEndptUID, CmCallbackType.CCT_AudioSession);
            });
        }

        // Tell cmSDK to follow Profile
        async void OnForegroundChanged(ProcessInfo info)
        {
            // Only the file name is logged here; CheckProfileAutoSwitch matches on the full path.
            string processFileName = Path.GetFileName(info.FilePath);

            LogHelper.Debug("Process Info: " + processFileName);
            LogHelper.Debug("Process Path: " + info.FilePath);

            await Task.Run(() =>
            {
                CheckProfileAutoSwitch(info);
            });
        }


        #region WPF functions
        /// <summary>
        /// Queues the sub window refresh, then waits for the UI thread to refresh the jack
        /// information of every console on the canvas.
        /// </summary>
        void RefreshDefaultDeviceIcon()
        {
            Console.WriteLine("Refresh Default Device Icon");

            RefreshSubWindow();

            this.Dispatcher.Invoke(() =>
            {
                foreach (EndpointConsole ep in EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList())
                {
                    ep.RefreshPanelJackInformation();
                }
            });
        }

        /// <summary>
        /// Volume events refresh mute and volume, and audio-session events refresh the session
        /// panel; any other eventID, including the default CCT_Unknown, does nothing. It returns
        /// early when the canvas is empty, and an unknown GUID is ignored because
        /// GetEndpointConsole returns null for it.
        /// </summary>
        void RefreshEndpointControl(Guid audEndptUID, CmCallbackType eventID = CmCallbackType.CCT_Unknown)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList().Count == 0)
                    return;

                if (eventID == CmCallbackType.CCT_DeviceVolume)
                {
                    var epConsole = GetEndpointConsole(audEndptUID);
                    if (epConsole is not null)
                    {
                        epConsole.RefreshPanelMute();
                        epConsole.RefreshPanelVolume();
                    }
                }
                else if (eventID == CmCallbackType.CCT_AudioSession)
                {
                    var epConsole = GetEndpointConsole(audEndptUID);

                    if (epConsole is not null)
                    {
                        epConsole.RefreshPanelSession();
                    }
                }
            });
        }

        /// <summary>
        /// Overload for effect-property changes: looks the console up in epConsoleList and passes
        /// on the property name, ignoring unknown endpoints.
        /// </summary>
        void RefreshEndpointControl(Guid audEndptUID, string propName)
        {
            var epConsole = GetEndpointConsole(audEndptUID);
            if (epConsole is not null)
            {
                epConsole.RefreshPanelEffect(propName);
            }
        }

        /// <summary>
        /// Handles a device arrival or removal once events have settled. It waits 100 ms on the
        /// calling timer thread, then on the UI thread rebuilds the driver's device list first.
        /// RebuildEndpointConsoleList reads GetDeviceList and RefreshCanvas draws from the rebuilt
        /// console list.
        /// </summary>
        void AudioEndpointRemovalArrivalCallback()
        {
            Task.Delay(100).Wait();

            this.Dispatcher.Invoke(new System.Action(() =>
            {
                DriverInstance.getInstance().RebuildAllDeviceList();
                InitHIDDevice();
                RebuildEndpointConsoleList();
                RefreshCanvas();
                RefreshSubWindow();
            }));
        }

        // Driver control by Event Callback function.
        void CheckProfileAutoSwitch(ProcessInfo info)
        {
            LogHelper.Trace();

            // Matches the exact full path against the auto-switch entries; the first match wins,
            // and with no match the current profile stays.
            var autoProfile = DriverInstance.getInstance().AutoSwitchCollection.Find(x => x.appPath == info.FilePath);
            if (autoProfile is not null)
            {
                LogHelper.Debug("FilePath Matched, Auto Switch.");

                // Switch to Preset for this audEndptUID
                DriverInstance.getInstance().ProfileChanged(autoProfile.bindingProfileName);

                RefreshProfileButton();
            }
        }

        #endregion Update Event

        #region Event Trigger
        /// <summary>
        /// Restarting a one-shot 500 ms timer on every call makes RefreshDevice run once, 500 ms
        /// after the last event; events at 0, 200 and 400 ms give one rebuild at about 900 ms. The
        /// lock stops concurrent pool-thread callers from each creating their own timer.
        /// </summary>
        private void DeviceChangedDebouncer()
        {
            lock (deviceChangedDebouncerLock)
            {
                if (deviceChangedDebouncer == null)
                {
                    deviceChangedDebouncer = new System.Timers.Timer(500);
                    deviceChangedDebouncer.Elapsed += (s, e) => RefreshDevice();
                    deviceChangedDebouncer.AutoReset = false;
                }

                deviceChangedDebouncer.Stop();
                deviceChangedDebouncer.Start();
            }
        }

        /// <summary>
        /// The timer is dropped under the same lock before the rebuild starts, so an event arriving
        /// during the rebuild creates a new timer and schedules another rebuild.
        /// </summary>
        private void RefreshDevice()
        {
            lock (deviceChangedDebouncerLock)
            {
                deviceChangedDebouncer?.Stop();
                deviceChangedDebouncer = null;
            }

            AudioEndpointRemovalArrivalCallback();
        }
        /// <summary>
        /// Same 500 ms one-shot restart scheme as DeviceChangedDebouncer, ending in
        /// RefreshDefaultDevice.
        /// </summary>
        private void DefaultDeviceDebouncer()
        {
            if (defaultDeviceDebouncer == null)
            {
                defaultDeviceDebouncer = new System.Timers.Timer(500);
                defaultDeviceDebouncer.Elapsed += (s, e) => RefreshDefaultDevice();
                defaultDeviceDebouncer.AutoReset = false;
            }

            defaultDeviceDebouncer.Stop();
            defaultDeviceDebouncer.Start();
        }
        private void RefreshDefaultDevice()
        {
            defaultDeviceDebouncer?.Stop();
            // A null field makes the next event build a fresh timer.
            defaultDeviceDebouncer = null;

            RefreshDefaultDeviceIcon();
        }

        /// <summary>
        /// Appends each non-ignored property change and restarts a 500 ms one-shot timer, so
        /// CheckProfileProperty sees the whole burst in one pass.
        /// </summary>
        private void ProfileChangedDebouncer(Guid audEndptUID, string propertyName)
        {
            if (profileChangedDebouncer == null)
            {
                profileChangedDebouncer = new System.Timers.Timer(500);
                profileChangedDebouncer.Elapsed += (s, e) => CheckProfileProperty();
                profileChangedDebouncer.AutoReset = false;
            }

            propertyChangedList.Add((audEndptUID, propertyName));

            profileChangedDebouncer.Stop();
            profileChangedDebouncer.Start();
        }

        /// <summary>
        /// Asks the driver about each queued endpoint and property pair in arrival order. At the
        /// first pair that reports a profile change, it refreshes the profile button, clears the
        /// queue and stops; when no pair reports a change, the pairs stay queued.
        /// </summary>
        private void CheckProfileProperty()
        {
            LogHelper.Trace();

            profileChangedDebouncer?.Stop();
            profileChangedDebouncer = null;

            LogHelper.Debug( $"propertyChangedList Count: {propertyChangedList.Count}" );
            foreach ((Guid, string) item in  propertyChangedList)
            {
                LogHelper.Debug("Check Property Name: " + item.Item2);
                if ( DriverInstance.getInstance().CheckProfileChanged( item.Item1, item.Item2 ) )
                {
                    RefreshProfileButton();
                    // The list is cleared only right before break, so the foreach enumerator is
                    // never advanced after the list has changed.
                    propertyChangedList.Clear();
                    break;
                }
            }
        }
        #endregion Event Trigger
    }
}
