/*
 * The non-production subscription service: the production SOAP proxy pointed at the address held
 * in the PRFormsExporter_PAWSubscriptionService setting.
 */
namespace PRFormsExporter
{
    public class PAWSubscriptionService : PRFormsExporter.Production.PAWSubscriptionService
    {
        public PAWSubscriptionService()
        {
            this.Url = PRFormsExporter.Properties.Settings.Default.PRFormsExporter_PAWSubscriptionService;
        }
    }
}
