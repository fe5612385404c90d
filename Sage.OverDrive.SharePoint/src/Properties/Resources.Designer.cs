namespace Sage.OverDrive.SharePoint.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Sage.OverDrive.SharePoint.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint Online.
        /// </summary>
        internal static string AdapterName {
            get {
                return ResourceManager.GetString("AdapterName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exchanges data with SharePoint Online lists through Microsoft Graph.
        /// </summary>
        internal static string AdapterDescription {
            get {
                return ResourceManager.GetString("AdapterDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap ico_connectivity_adapter_48x48 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ico_connectivity_adapter_48x48", resourceCulture);
            }
        }
    }
}
