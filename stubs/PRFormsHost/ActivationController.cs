/*
 * Stands in for the accounting program's activation UI; no subscription screen here.
 */
namespace Sage.Zenvato.UI.Activation
{
    public static class ActivationController
    {
        public static void ShowSubscriptionUpdates()
        {
        }
    }
}
