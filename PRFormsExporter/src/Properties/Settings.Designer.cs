/*
 * Settings of the subscription web-service client, read from the application's configuration file
 * (applicationSettings section PRFormsExporter.Properties.Settings).
 */
namespace PRFormsExporter.Properties
{
    public sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.ApplicationScopedSettingAttribute()]
        [System.Configuration.SpecialSettingAttribute(System.Configuration.SpecialSetting.WebServiceUrl)]
        [System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8080/Subscription/PAWSubscription.php")]
        public string PRFormsExporter_PAWSubscriptionService
        {
            get { return ((string)(this["PRFormsExporter_PAWSubscriptionService"])); }
        }
    }
}
