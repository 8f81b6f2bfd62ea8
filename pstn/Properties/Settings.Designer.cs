namespace pstn.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.3.0")]
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
    }
}
