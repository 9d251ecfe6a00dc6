namespace DeviceCommToolkit.WPF.Properties {

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DeviceCommToolkit.WPF.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string ViewStr_BLEDevice {
            get {
                return ResourceManager.GetString("ViewStr_BLEDevice", resourceCulture);
            }
        }
        
        internal static string ViewStr_Connect {
            get {
                return ResourceManager.GetString("ViewStr_Connect", resourceCulture);
            }
        }
        
        internal static string ViewStr_Paired {
            get {
                return ResourceManager.GetString("ViewStr_Paired", resourceCulture);
            }
        }
        
        internal static string ViewStr_SelectDevice {
            get {
                return ResourceManager.GetString("ViewStr_SelectDevice", resourceCulture);
            }
        }
    }
}
