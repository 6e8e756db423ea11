namespace QRLector.Properties
{
    // Ajustes del usuario que se guardan entre ejecuciones
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        // Moniker de la última cámara usada
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string UltimaCamara
        {
            get { return (string)this["UltimaCamara"]; }
            set { this["UltimaCamara"] = value; }
        }
    }
}
