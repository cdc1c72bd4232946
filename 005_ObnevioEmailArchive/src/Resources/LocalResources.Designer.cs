//------------------------------------------------------------------------------
// Strongly typed access to LocalResources.resx, in the form ResGen writes (/str).
//------------------------------------------------------------------------------

namespace Obnevio.EmailArchive.Resources {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LocalResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal LocalResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Obnevio.EmailArchive.Resources.LocalResources", typeof(LocalResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The license does not allow connecting to this repository.
        /// </summary>
        internal static string ERR_BadConnectionFeature {
            get {
                return ResourceManager.GetString("ERR_BadConnectionFeature", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The license file is for an earlier version.
        /// </summary>
        internal static string ERR_BadLicenseFileVersion {
            get {
                return ResourceManager.GetString("ERR_BadLicenseFileVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The license file lf.licx was not found.
        /// </summary>
        internal static string ERR_IANotFound {
            get {
                return ResourceManager.GetString("ERR_IANotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The license file does not include Email Archive.
        /// </summary>
        internal static string ERR_LicenseNoProduct {
            get {
                return ResourceManager.GetString("ERR_LicenseNoProduct", resourceCulture);
            }
        }
    }
}
