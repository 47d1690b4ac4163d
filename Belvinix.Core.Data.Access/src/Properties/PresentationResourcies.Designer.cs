namespace Belvinix.Core.Data.Access.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class PresentationResourcies {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        internal PresentationResourcies() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Belvinix.Core.Data.Access.Properties.PresentationResourcies", typeof(PresentationResourcies).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        public static string ServiceHelper_ServiceNotAvailable {
            get {
                return ResourceManager.GetString("ServiceHelper_ServiceNotAvailable", resourceCulture);
            }
        }
        public static string SkiDbMaintenance_CanClean {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_CanClean", resourceCulture);
            }
        }
        public static string SkiDbMaintenance_GetChangeScript_WrongFromVersion {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_GetChangeScript_WrongFromVersion", resourceCulture);
            }
        }
        public static string SkiDbMaintenance_ProviderName {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_ProviderName", resourceCulture);
            }
        }
        public static string SuperAccountExtensions_AbonementAmountFormat {
            get {
                return ResourceManager.GetString("SuperAccountExtensions_AbonementAmountFormat", resourceCulture);
            }
        }
        public static string SuperAccountExtensions_FromTime {
            get {
                return ResourceManager.GetString("SuperAccountExtensions_FromTime", resourceCulture);
            }
        }
        public static string SuperAccountExtensions_FullDateTime {
            get {
                return ResourceManager.GetString("SuperAccountExtensions_FullDateTime", resourceCulture);
            }
        }
        public static string SuperAccountExtensions_NotActivatedYet {
            get {
                return ResourceManager.GetString("SuperAccountExtensions_NotActivatedYet", resourceCulture);
            }
        }
        public static string SuperAccountExtensions_ShortDate {
            get {
                return ResourceManager.GetString("SuperAccountExtensions_ShortDate", resourceCulture);
            }
        }
        public static string SuperAccountExtensions_ShortTime {
            get {
                return ResourceManager.GetString("SuperAccountExtensions_ShortTime", resourceCulture);
            }
        }
        public static string SuperAccountExtensions_TicketCountTimesFormat {
            get {
                return ResourceManager.GetString("SuperAccountExtensions_TicketCountTimesFormat", resourceCulture);
            }
        }
        public static string SuperAccountExtensions_ToTime {
            get {
                return ResourceManager.GetString("SuperAccountExtensions_ToTime", resourceCulture);
            }
        }
    }
}
