#pragma warning disable 1591

namespace Obnevio.ImportAgent.Library {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public class Resources {
        
        /// <summary>
        /// Created on first access and then reused. The base name "Resource" is not this class's
        /// own name.
        /// </summary>
        private static global::System.Resources.ResourceManager ResourceManagerObject;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResMan {
            get {
                if (ResourceManagerObject == null) {
                    ResourceManagerObject = new global::System.Resources.ResourceManager("Obnevio.ImportAgent.Library.Resource", typeof(Resources).Assembly);
                }
                return ResourceManagerObject;
            }
        }
        
        public static string ImportAgent {
            get {
                // Looked up in the current thread's UI culture, since no culture is passed.
                return ResMan.GetString("ImportAgent");
            }
        }
    }
}
#pragma warning restore 1591
