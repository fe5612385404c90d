/*
 * Talks to the subscription service over SOAP with RPC-style calls: one reads the server status
 * for a vendor login, the other records a subscription purchase. Each operation has a blocking
 * form built on Invoke and a Begin/End pair built on BeginInvoke and EndInvoke. An End method must
 * receive the IAsyncResult that its matching Begin call returned. Arguments go out as an object
 * array, and the first element of the reply array is cast to the declared return type.
 */
#pragma warning disable 1591

namespace PRFormsExporter.Production {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PAW Subscription ServiceBinding", Namespace="https://efile.aatrix.com/Subscription/PAWSubscription.php?wsdl")]
    [System.ComponentModel.DesignTimeVisibleAttribute(false)]
    public class PAWSubscriptionService : System.Web.Services.Protocols.SoapHttpClientProtocol, IPawSubscriptionProxy {
        /// <summary>
        /// Sets the default HTTPS endpoint; callers can reassign Url before calling to point the
        /// proxy at another host.
        /// </summary>
        public PAWSubscriptionService() {
            this.Url = "https://efile.aatrix.com:443/Subscription/PAWSubscription.php";
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://efile.aatrix.com/Subscription/PAWSubscription.php/getServerStatus", RequestNamespace="https://efile.aatrix.com/Subscription/PAWSubscription.php?wsdl", ResponseNamespace="https://efile.aatrix.com/Subscription/PAWSubscription.php?wsdl")]
        [return: System.Xml.Serialization.SoapElementAttribute("r_sStatus")]
        public string getServerStatus(string p_sVendorLogin) {
            // Invoke uses the SoapRpcMethod attribute to build the request and blocks until the
            // reply arrives; a SOAP fault surfaces as an exception.
            object[] results = this.Invoke("getServerStatus", new object[] {
                        p_sVendorLogin});
            // The reply's single element, r_sStatus, arrives as results[0].
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetServerStatus(string p_sVendorLogin, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getServerStatus", new object[] {
                        p_sVendorLogin}, callback, asyncState);
        }
        
        public string EndgetServerStatus(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://efile.aatrix.com/Subscription/PAWSubscription.php/updatePAWSubscription", RequestNamespace="https://efile.aatrix.com/Subscription/PAWSubscription.php?wsdl", ResponseNamespace="https://efile.aatrix.com/Subscription/PAWSubscription.php?wsdl")]
        [return: System.Xml.Serialization.SoapElementAttribute("r_nSuccess")]
        public int updatePAWSubscription(string p_sVendorLogin, string p_sEIN, string p_sCustomerNumber, int p_sNumberOfEnrollmentsPurchased, string p_sExpirationDate, long p_nPackageCode) {
            // The array order must match the parameter list, because values are bound to SOAP
            // parameters by position.
            object[] results = this.Invoke("updatePAWSubscription", new object[] {
                        p_sVendorLogin,
                        p_sEIN,
                        p_sCustomerNumber,
                        p_sNumberOfEnrollmentsPurchased,
                        p_sExpirationDate,
                        p_nPackageCode});
            // r_nSuccess arrives as results[0]; the cast to int throws unless the reply holds an
            // int.
            return ((int)(results[0]));
        }
        
        public System.IAsyncResult BeginupdatePAWSubscription(string p_sVendorLogin, string p_sEIN, string p_sCustomerNumber, int p_sNumberOfEnrollmentsPurchased, string p_sExpirationDate, long p_nPackageCode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("updatePAWSubscription", new object[] {
                        p_sVendorLogin,
                        p_sEIN,
                        p_sCustomerNumber,
                        p_sNumberOfEnrollmentsPurchased,
                        p_sExpirationDate,
                        p_nPackageCode}, callback, asyncState);
        }
        
        public int EndupdatePAWSubscription(System.IAsyncResult asyncResult) {
            // EndInvoke blocks until the call started by BeginupdatePAWSubscription finishes, and
            // it rethrows any failure from that call.
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
    }
}

#pragma warning restore 1591
