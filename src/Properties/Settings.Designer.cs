namespace MagicOverhaul.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance;
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        public Settings() {
        }

        static Settings() {
            defaultInstance = ((Settings)(global::InitializerParams.SetParams(new Settings(), global::InitializerParams.ResolveSingleton)));
        }
    }
}
