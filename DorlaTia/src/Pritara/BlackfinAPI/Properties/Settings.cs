namespace Pritara.BlackfinAPI.Properties
{
    // The library's settings: LASTBUILD is the tool's own build, "major.minor.minor.incremental", sent to units that ask for it.
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("1.0.0.0")]
        public string LASTBUILD
        {
            get { return (string)this["LASTBUILD"]; }
        }
    }
}
