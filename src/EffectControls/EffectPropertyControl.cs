/*
 * Builds an effect panel in code. The constructor adds a localized header, one on/off switch and
 * any number of integer sliders, each through AddRow, which stacks a fixed-height grid row,
 * records the property name and regrows the control's height. Switch clicks and slider moves write
 * straight to the SDK for the endpoint. RefreshAllControls reads every property back on load,
 * raising _isRefreshing so the slider handlers skip the write-back that setting Value would
 * otherwise cause.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using TordaVan.Driver;
using static Cmedia.XearSDK;

namespace TordaVan.EffectControls
{
    /// <summary>
    /// Code-only base of the plain effect controls: a header, then one row per property, either an
    /// on/off switch or an integer slider. Only user actions write to the SDK, so a refresh from the
    /// device does not write its values back.
    /// </summary>
    public class EffectPropertyControl : UserControl, IUsrCtrlProperty
    {
        /// <summary>
        /// Every row is this tall, the header included, and AddRow derives the control's Height
        /// from it.
        /// </summary>
        private const int RowHeight = 30;

        private readonly Guid _audEndptUID;
        private readonly StackPanel _panel = new StackPanel();
        private readonly Dictionary<string, CheckBox> _switches = new Dictionary<string, CheckBox>();
        private readonly Dictionary<string, Slider> _sliders = new Dictionary<string, Slider>();
        private bool _isRefreshing;

        /// <summary>
        /// Filled in row order with switches and sliders alike, so a caller can match a changed SDK
        /// property to this control.
        /// </summary>
        public List<string> propertyNames { get; } = new List<string>();

        protected EffectPropertyControl(Guid audEndptUID, CmLicenseCategory category, string switchProperty,
            params (string name, int min, int max)[] values)
        {
            _audEndptUID = audEndptUID;
            Width = 360;
            Content = _panel;

            Label header = new Label { FontWeight = FontWeights.Bold, Height = RowHeight };
            // Substring(4) drops the "CLC_" prefix, so CLC_Equalizer10Bands looks up
            // "Effect_ShortName_Equalizer10Bands". A resource reference, rather than a fixed
            // value, lets the header follow a swapped language dictionary.
            header.SetResourceReference(ContentControl.ContentProperty, "Effect_ShortName_" + category.ToString().Substring(4));
            _panel.Children.Add(header);

            AddSwitch(switchProperty);
            foreach (var value in values)
            {
                AddSlider(value.name, value.min, value.max);
            }

            // Runs on each Loaded, so a control put back into the visual tree shows the device's
            // current values.
            Loaded += (s, e) => RefreshAllControls();
        }

        protected void AddSwitch(string property)
        {
            CheckBox checkBox = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
            // Click, unlike Checked, is raised by user input and not by setting IsChecked, so a
            // refresh writes nothing back. The HID status is updated only after the SDK accepts
            // the value.
            checkBox.Click += (s, e) =>
            {
                int value = (checkBox.IsChecked == true) ? 1 : 0;
                if (Cmedia.XearSDK.SetProperty(_audEndptUID, property, value, out CmErr err))
                {
                    DriverInstance.getInstance().SetHIDStatus(_audEndptUID, property, (byte)value);
                }
            };
            _switches.Add(property, checkBox);
            AddRow(property, checkBox, null);
        }

        private void AddSlider(string property, int min, int max)
        {
            // A tick frequency of 1 with snapping keeps the value whole, so the (int) cast on
            // write loses nothing.
            Slider slider = new Slider
            {
                Minimum = min,
                Maximum = max,
                TickFrequency = 1,
                IsSnapToTickEnabled = true,
                VerticalAlignment = VerticalAlignment.Center
            };
            Label valueLabel = new Label();
            valueLabel.SetBinding(ContentControl.ContentProperty, new Binding("Value") { Source = slider });
            slider.ValueChanged += (s, e) =>
            {
                // Setting Value in RefreshAllControls also raises ValueChanged. This flag keeps
                // that read-back from being written to the SDK again.
                if (!_isRefreshing)
                {
                    Cmedia.XearSDK.SetProperty(_audEndptUID, property, (int)slider.Value, out CmErr err);
                }
            };
            _sliders.Add(property, slider);
            AddRow(property, slider, valueLabel);
        }

        private void AddRow(string property, Control control, Label valueLabel)
        {
            Grid row = new Grid { Height = RowHeight };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(170) });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });

            // The row label shows the raw SDK property name, not a localized text.
            row.Children.Add(new Label { Content = property });
            Grid.SetColumn(control, 1);
            row.Children.Add(control);
            if (valueLabel != null)
            {
                Grid.SetColumn(valueLabel, 2);
                row.Children.Add(valueLabel);
            }

            _panel.Children.Add(row);
            propertyNames.Add(property);
            // The count includes the header. For example, EQControl's header, switch and ten bands
            // give 12 children, so the height is 30 * 12 + 10 = 370.
            Height = RowHeight * _panel.Children.Count + 10;
        }

        /// <summary>
        /// Re-reads every property; a failed read leaves its control as it was.
        /// </summary>
        public void RefreshAllControls()
        {
            _isRefreshing = true;
            foreach (var item in _switches)
            {
                if (Cmedia.XearSDK.GetProperty(_audEndptUID, item.Key, out int value, out CmErr err))
                {
                    // Any value other than 1 unchecks the box.
                    item.Value.IsChecked = value == 1;
                }
            }
            foreach (var item in _sliders)
            {
                if (Cmedia.XearSDK.GetProperty(_audEndptUID, item.Key, out int value, out CmErr err))
                {
                    // WPF coerces Value into Minimum..Maximum, so an out-of-range reading is shown
                    // clamped.
                    item.Value.Value = value;
                }
            }
            _isRefreshing = false;
        }
    }
}
