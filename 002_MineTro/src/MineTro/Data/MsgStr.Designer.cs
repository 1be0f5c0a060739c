namespace MineTro.Data {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class MsgStr {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal MsgStr() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("MineTro.Data.MsgStr", typeof(MsgStr).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string Branch {
            get { return ResourceManager.GetString("Branch", resourceCulture); }
        }

        internal static string ChangeInheritsX {
            get { return ResourceManager.GetString("ChangeInheritsX", resourceCulture); }
        }

        internal static string ChangeX {
            get { return ResourceManager.GetString("ChangeX", resourceCulture); }
        }

        internal static string CreateAdornment {
            get { return ResourceManager.GetString("CreateAdornment", resourceCulture); }
        }

        internal static string CreateBranch {
            get { return ResourceManager.GetString("CreateBranch", resourceCulture); }
        }

        internal static string CreateLinkedGraphic {
            get { return ResourceManager.GetString("CreateLinkedGraphic", resourceCulture); }
        }

        internal static string Custom {
            get { return ResourceManager.GetString("Custom", resourceCulture); }
        }

        internal static string Document {
            get { return ResourceManager.GetString("Document", resourceCulture); }
        }

        internal static string Grafting {
            get { return ResourceManager.GetString("Grafting", resourceCulture); }
        }

        internal static string Layouting {
            get { return ResourceManager.GetString("Layouting", resourceCulture); }
        }

        internal static string Map {
            get { return ResourceManager.GetString("Map", resourceCulture); }
        }

        internal static string MindMap_Title {
            get { return ResourceManager.GetString("MindMap_Title", resourceCulture); }
        }

        internal static string New_Branch {
            get { return ResourceManager.GetString("New_Branch", resourceCulture); }
        }

        internal static string New_Text_Attachment {
            get { return ResourceManager.GetString("New_Text_Attachment", resourceCulture); }
        }
    }
}
