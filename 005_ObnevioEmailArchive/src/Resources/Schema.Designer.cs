//------------------------------------------------------------------------------
// Strongly typed access to Schema.resx, in the form ResGen writes (/str).
//------------------------------------------------------------------------------

namespace Obnevio.EmailArchive.Resources {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Schema {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Schema() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Obnevio.EmailArchive.Resources.Schema", typeof(Schema).Assembly);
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
        ///   Looks up a localized string similar to the XML schema of config.xml.
        /// </summary>
        internal static string ConfigSchema {
            get {
                return ResourceManager.GetString("ConfigSchema", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to the XML schema of an import profile.
        /// </summary>
        internal static string ProfileSchema {
            get {
                return ResourceManager.GetString("ProfileSchema", resourceCulture);
            }
        }
    }
}
