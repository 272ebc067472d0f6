namespace Evritra.MCP.Core.Engine.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("\"\\Evritra\\Message_Center_Plus\\Local_Repository\"")]
        public string LocalRepositoryPath {
            get {
                return ((string)(this["LocalRepositoryPath"]));
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("\"http://www.evritra.com\"")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string ServerRepositoryAddress {
            get {
                return ((string)(this["ServerRepositoryAddress"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("\"%programfiles%\\Evritra\\Message Center Plus\"")]
        public string MessageCenterApplicationPath {
            get {
                return ((string)(this["MessageCenterApplicationPath"]));
            }
        }
    }
}
