namespace Belvinix.Core.Data.Access.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DbScripts {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        internal DbScripts() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Belvinix.Core.Data.Access.Properties.DbScripts", typeof(DbScripts).Assembly);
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
        internal static string create_v001 {
            get {
                return ResourceManager.GetString("create_v001", resourceCulture);
            }
        }
        internal static string create_v010 {
            get {
                return ResourceManager.GetString("create_v010", resourceCulture);
            }
        }
        internal static string create_v030__for_debug_only_ {
            get {
                return ResourceManager.GetString("create_v030 (for debug only)", resourceCulture);
            }
        }
        internal static string from_v001_to_v002 {
            get {
                return ResourceManager.GetString("from_v001_to_v002", resourceCulture);
            }
        }
        internal static string from_v002_to_v003 {
            get {
                return ResourceManager.GetString("from_v002_to_v003", resourceCulture);
            }
        }
        internal static string from_v003_to_v004 {
            get {
                return ResourceManager.GetString("from_v003_to_v004", resourceCulture);
            }
        }
        internal static string from_v004_to_v005 {
            get {
                return ResourceManager.GetString("from_v004_to_v005", resourceCulture);
            }
        }
        internal static string from_v005_to_v006 {
            get {
                return ResourceManager.GetString("from_v005_to_v006", resourceCulture);
            }
        }
        internal static string from_v006_to_v007 {
            get {
                return ResourceManager.GetString("from_v006_to_v007", resourceCulture);
            }
        }
        internal static string from_v007_to_v008 {
            get {
                return ResourceManager.GetString("from_v007_to_v008", resourceCulture);
            }
        }
        internal static string from_v008_to_v009 {
            get {
                return ResourceManager.GetString("from_v008_to_v009", resourceCulture);
            }
        }
        internal static string from_v009_to_v010 {
            get {
                return ResourceManager.GetString("from_v009_to_v010", resourceCulture);
            }
        }
        internal static string from_v010_to_v011 {
            get {
                return ResourceManager.GetString("from_v010_to_v011", resourceCulture);
            }
        }
        internal static string from_v011_to_v012 {
            get {
                return ResourceManager.GetString("from_v011_to_v012", resourceCulture);
            }
        }
        internal static string from_v012_to_v013 {
            get {
                return ResourceManager.GetString("from_v012_to_v013", resourceCulture);
            }
        }
        internal static string from_v013_to_v014 {
            get {
                return ResourceManager.GetString("from_v013_to_v014", resourceCulture);
            }
        }
        internal static string from_v014_to_v015 {
            get {
                return ResourceManager.GetString("from_v014_to_v015", resourceCulture);
            }
        }
        internal static string from_v015_to_v016 {
            get {
                return ResourceManager.GetString("from_v015_to_v016", resourceCulture);
            }
        }
        internal static string from_v016_to_v017 {
            get {
                return ResourceManager.GetString("from_v016_to_v017", resourceCulture);
            }
        }
        internal static string from_v017_to_v018 {
            get {
                return ResourceManager.GetString("from_v017_to_v018", resourceCulture);
            }
        }
        internal static string from_v018_to_v019 {
            get {
                return ResourceManager.GetString("from_v018_to_v019", resourceCulture);
            }
        }
        internal static string from_v019_to_v020 {
            get {
                return ResourceManager.GetString("from_v019_to_v020", resourceCulture);
            }
        }
        internal static string from_v020_to_v021 {
            get {
                return ResourceManager.GetString("from_v020_to_v021", resourceCulture);
            }
        }
        internal static string from_v021_to_v022 {
            get {
                return ResourceManager.GetString("from_v021_to_v022", resourceCulture);
            }
        }
        internal static string from_v022_to_v023 {
            get {
                return ResourceManager.GetString("from_v022_to_v023", resourceCulture);
            }
        }
        internal static string from_v023_to_v024 {
            get {
                return ResourceManager.GetString("from_v023_to_v024", resourceCulture);
            }
        }
        internal static string from_v024_to_v025 {
            get {
                return ResourceManager.GetString("from_v024_to_v025", resourceCulture);
            }
        }
        internal static string from_v025_to_v026 {
            get {
                return ResourceManager.GetString("from_v025_to_v026", resourceCulture);
            }
        }
        internal static string from_v026_to_v027 {
            get {
                return ResourceManager.GetString("from_v026_to_v027", resourceCulture);
            }
        }
        internal static string from_v027_to_v028 {
            get {
                return ResourceManager.GetString("from_v027_to_v028", resourceCulture);
            }
        }
        internal static string from_v028_to_v029 {
            get {
                return ResourceManager.GetString("from_v028_to_v029", resourceCulture);
            }
        }
        internal static string from_v029_to_v030 {
            get {
                return ResourceManager.GetString("from_v029_to_v030", resourceCulture);
            }
        }
        internal static string from_v030_to_v031 {
            get {
                return ResourceManager.GetString("from_v030_to_v031", resourceCulture);
            }
        }
        internal static string from_v031_to_v032 {
            get {
                return ResourceManager.GetString("from_v031_to_v032", resourceCulture);
            }
        }
        internal static string from_v032_to_v033 {
            get {
                return ResourceManager.GetString("from_v032_to_v033", resourceCulture);
            }
        }
        internal static string from_v033_to_v034 {
            get {
                return ResourceManager.GetString("from_v033_to_v034", resourceCulture);
            }
        }
        internal static string from_v034_to_v035 {
            get {
                return ResourceManager.GetString("from_v034_to_v035", resourceCulture);
            }
        }
        internal static string from_v035_to_v036 {
            get {
                return ResourceManager.GetString("from_v035_to_v036", resourceCulture);
            }
        }
        internal static string from_v036_to_v037 {
            get {
                return ResourceManager.GetString("from_v036_to_v037", resourceCulture);
            }
        }
        internal static string from_v037_to_v038 {
            get {
                return ResourceManager.GetString("from_v037_to_v038", resourceCulture);
            }
        }
        internal static string from_v038_to_v039 {
            get {
                return ResourceManager.GetString("from_v038_to_v039", resourceCulture);
            }
        }
        internal static string from_v039_to_v040 {
            get {
                return ResourceManager.GetString("from_v039_to_v040", resourceCulture);
            }
        }
        internal static string from_v040_to_v041 {
            get {
                return ResourceManager.GetString("from_v040_to_v041", resourceCulture);
            }
        }
        internal static string from_v041_to_v042 {
            get {
                return ResourceManager.GetString("from_v041_to_v042", resourceCulture);
            }
        }
        internal static string from_v042_to_v043 {
            get {
                return ResourceManager.GetString("from_v042_to_v043", resourceCulture);
            }
        }
        internal static string from_v043_to_v044 {
            get {
                return ResourceManager.GetString("from_v043_to_v044", resourceCulture);
            }
        }
        internal static string from_v044_to_v045 {
            get {
                return ResourceManager.GetString("from_v044_to_v045", resourceCulture);
            }
        }
        internal static string from_v045_to_v046 {
            get {
                return ResourceManager.GetString("from_v045_to_v046", resourceCulture);
            }
        }
        internal static string from_v046_to_v047 {
            get {
                return ResourceManager.GetString("from_v046_to_v047", resourceCulture);
            }
        }
        internal static string from_v047_to_v048 {
            get {
                return ResourceManager.GetString("from_v047_to_v048", resourceCulture);
            }
        }
        internal static string from_v048_to_v049 {
            get {
                return ResourceManager.GetString("from_v048_to_v049", resourceCulture);
            }
        }
        internal static string from_v049_to_v050 {
            get {
                return ResourceManager.GetString("from_v049_to_v050", resourceCulture);
            }
        }
        internal static string from_v050_to_v051 {
            get {
                return ResourceManager.GetString("from_v050_to_v051", resourceCulture);
            }
        }
        internal static string from_v051_to_v052 {
            get {
                return ResourceManager.GetString("from_v051_to_v052", resourceCulture);
            }
        }
        internal static string from_v052_to_v053 {
            get {
                return ResourceManager.GetString("from_v052_to_v053", resourceCulture);
            }
        }
        internal static string from_v053_to_v054 {
            get {
                return ResourceManager.GetString("from_v053_to_v054", resourceCulture);
            }
        }
        internal static string from_v054_to_v055 {
            get {
                return ResourceManager.GetString("from_v054_to_v055", resourceCulture);
            }
        }
        internal static string from_v055_to_v056 {
            get {
                return ResourceManager.GetString("from_v055_to_v056", resourceCulture);
            }
        }
        internal static string from_v056_to_v057 {
            get {
                return ResourceManager.GetString("from_v056_to_v057", resourceCulture);
            }
        }
        internal static string from_v057_to_v058 {
            get {
                return ResourceManager.GetString("from_v057_to_v058", resourceCulture);
            }
        }
        internal static string from_v058_to_v059 {
            get {
                return ResourceManager.GetString("from_v058_to_v059", resourceCulture);
            }
        }
        internal static string from_v059_to_v060 {
            get {
                return ResourceManager.GetString("from_v059_to_v060", resourceCulture);
            }
        }
        internal static string from_v060_to_v061 {
            get {
                return ResourceManager.GetString("from_v060_to_v061", resourceCulture);
            }
        }
        internal static string from_v061_to_v062 {
            get {
                return ResourceManager.GetString("from_v061_to_v062", resourceCulture);
            }
        }
        internal static string from_v062_to_v063 {
            get {
                return ResourceManager.GetString("from_v062_to_v063", resourceCulture);
            }
        }
        internal static string from_v063_to_v064 {
            get {
                return ResourceManager.GetString("from_v063_to_v064", resourceCulture);
            }
        }
        internal static string from_v064_to_v065 {
            get {
                return ResourceManager.GetString("from_v064_to_v065", resourceCulture);
            }
        }
        internal static string from_v065_to_v066 {
            get {
                return ResourceManager.GetString("from_v065_to_v066", resourceCulture);
            }
        }
        internal static string from_v066_to_v067 {
            get {
                return ResourceManager.GetString("from_v066_to_v067", resourceCulture);
            }
        }
        internal static string from_v067_to_v068 {
            get {
                return ResourceManager.GetString("from_v067_to_v068", resourceCulture);
            }
        }
        internal static string from_v068_to_v069 {
            get {
                return ResourceManager.GetString("from_v068_to_v069", resourceCulture);
            }
        }
        internal static string from_v069_to_v070 {
            get {
                return ResourceManager.GetString("from_v069_to_v070", resourceCulture);
            }
        }
        internal static string from_v070_to_v071 {
            get {
                return ResourceManager.GetString("from_v070_to_v071", resourceCulture);
            }
        }
        internal static string from_v071_to_v072 {
            get {
                return ResourceManager.GetString("from_v071_to_v072", resourceCulture);
            }
        }
        internal static string from_v072_to_v073 {
            get {
                return ResourceManager.GetString("from_v072_to_v073", resourceCulture);
            }
        }
        internal static string from_v073_to_v074 {
            get {
                return ResourceManager.GetString("from_v073_to_v074", resourceCulture);
            }
        }
        internal static string from_v074_to_v075 {
            get {
                return ResourceManager.GetString("from_v074_to_v075", resourceCulture);
            }
        }
        internal static string from_v075_to_v076 {
            get {
                return ResourceManager.GetString("from_v075_to_v076", resourceCulture);
            }
        }
        internal static string from_v076_to_v077 {
            get {
                return ResourceManager.GetString("from_v076_to_v077", resourceCulture);
            }
        }
        internal static string from_v077_to_v078 {
            get {
                return ResourceManager.GetString("from_v077_to_v078", resourceCulture);
            }
        }
        internal static string from_v078_to_v079 {
            get {
                return ResourceManager.GetString("from_v078_to_v079", resourceCulture);
            }
        }
        internal static string from_v079_to_v080 {
            get {
                return ResourceManager.GetString("from_v079_to_v080", resourceCulture);
            }
        }
        internal static string from_v080_to_v081 {
            get {
                return ResourceManager.GetString("from_v080_to_v081", resourceCulture);
            }
        }
        internal static string from_v081_to_v082 {
            get {
                return ResourceManager.GetString("from_v081_to_v082", resourceCulture);
            }
        }
        internal static string from_v082_to_v083 {
            get {
                return ResourceManager.GetString("from_v082_to_v083", resourceCulture);
            }
        }
        internal static string from_v083_to_v084 {
            get {
                return ResourceManager.GetString("from_v083_to_v084", resourceCulture);
            }
        }
        internal static string from_v084_to_v085 {
            get {
                return ResourceManager.GetString("from_v084_to_v085", resourceCulture);
            }
        }
        internal static string from_v085_to_v086 {
            get {
                return ResourceManager.GetString("from_v085_to_v086", resourceCulture);
            }
        }
        internal static string from_v086_to_v087 {
            get {
                return ResourceManager.GetString("from_v086_to_v087", resourceCulture);
            }
        }
        internal static string from_v087_to_v088 {
            get {
                return ResourceManager.GetString("from_v087_to_v088", resourceCulture);
            }
        }
        internal static string from_v088_to_v089 {
            get {
                return ResourceManager.GetString("from_v088_to_v089", resourceCulture);
            }
        }
        internal static string from_v089_to_v090 {
            get {
                return ResourceManager.GetString("from_v089_to_v090", resourceCulture);
            }
        }
        internal static string from_v090_to_v091 {
            get {
                return ResourceManager.GetString("from_v090_to_v091", resourceCulture);
            }
        }
        internal static string from_v091_to_v092 {
            get {
                return ResourceManager.GetString("from_v091_to_v092", resourceCulture);
            }
        }
        internal static string from_v092_to_v093 {
            get {
                return ResourceManager.GetString("from_v092_to_v093", resourceCulture);
            }
        }
        internal static string from_v093_to_v094 {
            get {
                return ResourceManager.GetString("from_v093_to_v094", resourceCulture);
            }
        }
        internal static string from_v094_to_v095 {
            get {
                return ResourceManager.GetString("from_v094_to_v095", resourceCulture);
            }
        }
        internal static string from_v095_to_v096 {
            get {
                return ResourceManager.GetString("from_v095_to_v096", resourceCulture);
            }
        }
        internal static string from_v096_to_v097 {
            get {
                return ResourceManager.GetString("from_v096_to_v097", resourceCulture);
            }
        }
        internal static string from_v097_to_v098 {
            get {
                return ResourceManager.GetString("from_v097_to_v098", resourceCulture);
            }
        }
        internal static string from_v098_to_v099 {
            get {
                return ResourceManager.GetString("from_v098_to_v099", resourceCulture);
            }
        }
        internal static string from_v099_to_v100 {
            get {
                return ResourceManager.GetString("from_v099_to_v100", resourceCulture);
            }
        }
        internal static string from_v100_to_v101 {
            get {
                return ResourceManager.GetString("from_v100_to_v101", resourceCulture);
            }
        }
        internal static string from_v101_to_v102 {
            get {
                return ResourceManager.GetString("from_v101_to_v102", resourceCulture);
            }
        }
        internal static string from_v102_to_v103 {
            get {
                return ResourceManager.GetString("from_v102_to_v103", resourceCulture);
            }
        }
        internal static string from_v103_to_v104 {
            get {
                return ResourceManager.GetString("from_v103_to_v104", resourceCulture);
            }
        }
        internal static string from_v104_to_v105 {
            get {
                return ResourceManager.GetString("from_v104_to_v105", resourceCulture);
            }
        }
        internal static string from_v105_to_v106 {
            get {
                return ResourceManager.GetString("from_v105_to_v106", resourceCulture);
            }
        }
        internal static string from_v106_to_v107 {
            get {
                return ResourceManager.GetString("from_v106_to_v107", resourceCulture);
            }
        }
        internal static string from_v107_to_v108 {
            get {
                return ResourceManager.GetString("from_v107_to_v108", resourceCulture);
            }
        }
        internal static string from_v108_to_v109 {
            get {
                return ResourceManager.GetString("from_v108_to_v109", resourceCulture);
            }
        }
        internal static string from_v109_to_v110 {
            get {
                return ResourceManager.GetString("from_v109_to_v110", resourceCulture);
            }
        }
        internal static string from_v110_to_v111 {
            get {
                return ResourceManager.GetString("from_v110_to_v111", resourceCulture);
            }
        }
        internal static string from_v111_to_v112 {
            get {
                return ResourceManager.GetString("from_v111_to_v112", resourceCulture);
            }
        }
        internal static string from_v112_to_v113 {
            get {
                return ResourceManager.GetString("from_v112_to_v113", resourceCulture);
            }
        }
        internal static string from_v113_to_v114 {
            get {
                return ResourceManager.GetString("from_v113_to_v114", resourceCulture);
            }
        }
        internal static string from_v114_to_v115 {
            get {
                return ResourceManager.GetString("from_v114_to_v115", resourceCulture);
            }
        }
        internal static string from_v115_to_v116 {
            get {
                return ResourceManager.GetString("from_v115_to_v116", resourceCulture);
            }
        }
        internal static string from_v116_to_v117 {
            get {
                return ResourceManager.GetString("from_v116_to_v117", resourceCulture);
            }
        }
        internal static string from_v117_to_v118 {
            get {
                return ResourceManager.GetString("from_v117_to_v118", resourceCulture);
            }
        }
        internal static string from_v118_to_v119 {
            get {
                return ResourceManager.GetString("from_v118_to_v119", resourceCulture);
            }
        }
        internal static string from_v119_to_v120 {
            get {
                return ResourceManager.GetString("from_v119_to_v120", resourceCulture);
            }
        }
        internal static string from_v120_to_v121 {
            get {
                return ResourceManager.GetString("from_v120_to_v121", resourceCulture);
            }
        }
        internal static string from_v121_to_v122 {
            get {
                return ResourceManager.GetString("from_v121_to_v122", resourceCulture);
            }
        }
        internal static string from_v122_to_v123 {
            get {
                return ResourceManager.GetString("from_v122_to_v123", resourceCulture);
            }
        }
        internal static string from_v123_to_v124 {
            get {
                return ResourceManager.GetString("from_v123_to_v124", resourceCulture);
            }
        }
        internal static string from_v124_to_v125 {
            get {
                return ResourceManager.GetString("from_v124_to_v125", resourceCulture);
            }
        }

    }
}
