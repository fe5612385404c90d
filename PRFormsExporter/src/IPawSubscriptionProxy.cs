/*
 * Declares both subscription operations as an interface, which PAWSubscriptionService implements,
 * so callers can use a different implementation.
 */
namespace PRFormsExporter
{
    public interface IPawSubscriptionProxy
    {
        string getServerStatus(string p_sVendorLogin);
        int updatePAWSubscription(string p_sVendorLogin, string p_sEIN, string p_sCustomerNumber, int p_sNumberOfEnrollmentsPurchased, string p_sExpirationDate, long p_nPackageCode);
    }
}
