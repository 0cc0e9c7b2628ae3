/*
 * Keeps the tool's saved settings behind one shared instance, Default: PathColor is a per-user
 * value that starts empty and can be changed, while ColorRvtName is an application-wide value
 * fixed to its default file name, with a getter only.
 */
namespace Zenvavan.TalvaVel.Tools.Properties {
    
    
    /// <summary>
    /// The tool's user settings: the colour template in use and the name of the installed one.
    /// </summary>
    public sealed partial class ToolSettings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized.
        /// </summary>
        private static ToolSettings defaultInstance = ((ToolSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ToolSettings())));
        
        public static ToolSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PathColor {
            get {
                return ((string)(this["PathColor"]));
            }
            set {
                // The change stays in memory until Save is called on the settings.
                this["PathColor"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TalvaVel_Colors.rvt")]
        public string ColorRvtName {
            get {
                return ((string)(this["ColorRvtName"]));
            }
        }
    }
}
