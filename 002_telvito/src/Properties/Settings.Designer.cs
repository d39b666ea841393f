namespace telvito.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public byte ButtonHysAddre0 {
            get {
                return ((byte)(this["ButtonHysAddre0"]));
            }
            set {
                this["ButtonHysAddre0"] = ((byte)(value));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public byte ButtonHysAddre1 {
            get {
                return ((byte)(this["ButtonHysAddre1"]));
            }
            set {
                this["ButtonHysAddre1"] = ((byte)(value));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public byte ButtonHysAddre2 {
            get {
                return ((byte)(this["ButtonHysAddre2"]));
            }
            set {
                this["ButtonHysAddre2"] = ((byte)(value));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public byte ButtonHysAddre3 {
            get {
                return ((byte)(this["ButtonHysAddre3"]));
            }
            set {
                this["ButtonHysAddre3"] = ((byte)(value));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public byte ButtonHysAddre4 {
            get {
                return ((byte)(this["ButtonHysAddre4"]));
            }
            set {
                this["ButtonHysAddre4"] = ((byte)(value));
            }
        }
    }
}
