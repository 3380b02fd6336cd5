/*
 * JSON model for one auto-switch entry that binds an application path to a profile name, with a
 * widget name and icon; JsonProperty fixes the PascalCase file keys, and every value starts as an
 * empty string.
 */
using Newtonsoft.Json;

namespace TordaVan.Driver.Profiles
{
    public class AutoSwitchTemplate
    {
        [JsonProperty("WidgetName")]
        public string widgetName { get; set; }

        [JsonProperty("AppPath")]
        public string appPath { get; set; }

        [JsonProperty("BindingProfileName")]
        public string bindingProfileName { get; set; }

        [JsonProperty("Icon")]
        public string icon { get; set; }

        public AutoSwitchTemplate()
        {
            widgetName = string.Empty;
            appPath = string.Empty;
            bindingProfileName = string.Empty;
            icon = string.Empty;
        }
    }
}
