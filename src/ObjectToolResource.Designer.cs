namespace ValleTia.ObjectToolControls {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    internal class ObjectToolResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ObjectToolResource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ValleTia.ObjectToolControls.ObjectToolResource", typeof(ObjectToolResource).Assembly);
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
        
        internal static string ALIGN_FRAME_MULTIPLE_SELECTION {
            get {
                return ResourceManager.GetString("ALIGN_FRAME_MULTIPLE_SELECTION", resourceCulture);
            }
        }
        
        internal static string ALIGN_OBJECT_BAD_POINTS {
            get {
                return ResourceManager.GetString("ALIGN_OBJECT_BAD_POINTS", resourceCulture);
            }
        }
        
        internal static string ALIGN_OBJECT_GFX_TEXT_FROM {
            get {
                return ResourceManager.GetString("ALIGN_OBJECT_GFX_TEXT_FROM", resourceCulture);
            }
        }
        
        internal static string ALIGN_OBJECT_GFX_TEXT_TO {
            get {
                return ResourceManager.GetString("ALIGN_OBJECT_GFX_TEXT_TO", resourceCulture);
            }
        }
        
        internal static string ALIGN_TARGET_INVALID_AXIS {
            get {
                return ResourceManager.GetString("ALIGN_TARGET_INVALID_AXIS", resourceCulture);
            }
        }
        
        internal static string ALIGN_TARGET_NO_OBJECT_SELECTED {
            get {
                return ResourceManager.GetString("ALIGN_TARGET_NO_OBJECT_SELECTED", resourceCulture);
            }
        }
        
        internal static string AXIS_START_POINT {
            get {
                return ResourceManager.GetString("AXIS_START_POINT", resourceCulture);
            }
        }
        
        internal static string CnvMotionLinear {
            get {
                return ResourceManager.GetString("CnvMotionLinear", resourceCulture);
            }
        }
        
        internal static string CnvMotionRotational {
            get {
                return ResourceManager.GetString("CnvMotionRotational", resourceCulture);
            }
        }
        
        internal static string ConveyorCreatedFormat {
            get {
                return ResourceManager.GetString("ConveyorCreatedFormat", resourceCulture);
            }
        }
        
        internal static string ConveyorLengthLabel {
            get {
                return ResourceManager.GetString("ConveyorLengthLabel", resourceCulture);
            }
        }
        
        internal static string ConveyorRadiusLabel {
            get {
                return ResourceManager.GetString("ConveyorRadiusLabel", resourceCulture);
            }
        }
        
        internal static string CREATE_FRAME_THREE_POINTS_FIRST_POINT_X_AXIS {
            get {
                return ResourceManager.GetString("CREATE_FRAME_THREE_POINTS_FIRST_POINT_X_AXIS", resourceCulture);
            }
        }
        
        internal static string CREATE_FRAME_THREE_POINTS_FRAME_POSITION {
            get {
                return ResourceManager.GetString("CREATE_FRAME_THREE_POINTS_FRAME_POSITION", resourceCulture);
            }
        }
        
        internal static string CREATE_FRAME_THREE_POINTS_INVALID_POINTS {
            get {
                return ResourceManager.GetString("CREATE_FRAME_THREE_POINTS_INVALID_POINTS", resourceCulture);
            }
        }
        
        internal static string CREATE_FRAME_THREE_POINTS_POINT_X_AXIS {
            get {
                return ResourceManager.GetString("CREATE_FRAME_THREE_POINTS_POINT_X_AXIS", resourceCulture);
            }
        }
        
        internal static string CREATE_FRAME_THREE_POINTS_POINT_XY_PLANE {
            get {
                return ResourceManager.GetString("CREATE_FRAME_THREE_POINTS_POINT_XY_PLANE", resourceCulture);
            }
        }
        
        internal static string CREATE_FRAME_THREE_POINTS_POINT_Y_AXIS {
            get {
                return ResourceManager.GetString("CREATE_FRAME_THREE_POINTS_POINT_Y_AXIS", resourceCulture);
            }
        }
        
        internal static string CREATE_FRAME_THREE_POINTS_SECOND_POINT_X_AXIS {
            get {
                return ResourceManager.GetString("CREATE_FRAME_THREE_POINTS_SECOND_POINT_X_AXIS", resourceCulture);
            }
        }
        
        internal static string ERROR_CANT_FIND_NORMAL {
            get {
                return ResourceManager.GetString("ERROR_CANT_FIND_NORMAL", resourceCulture);
            }
        }
        
        internal static string EX_JJOG {
            get {
                return ResourceManager.GetString("EX_JJOG", resourceCulture);
            }
        }
        
        internal static string EXT_AXIS {
            get {
                return ResourceManager.GetString("EXT_AXIS", resourceCulture);
            }
        }
        
        internal static string FRAME_CREATED {
            get {
                return ResourceManager.GetString("FRAME_CREATED", resourceCulture);
            }
        }
        
        internal static string JJOG_CFG {
            get {
                return ResourceManager.GetString("JJOG_CFG", resourceCulture);
            }
        }
        
        internal static string JJOG_EXTAX {
            get {
                return ResourceManager.GetString("JJOG_EXTAX", resourceCulture);
            }
        }
        
        internal static string JJOG_LOCKTCP {
            get {
                return ResourceManager.GetString("JJOG_LOCKTCP", resourceCulture);
            }
        }
        
        internal static string JJOG_STEP {
            get {
                return ResourceManager.GetString("JJOG_STEP", resourceCulture);
            }
        }
        
        internal static string JJOG_TCP {
            get {
                return ResourceManager.GetString("JJOG_TCP", resourceCulture);
            }
        }
        
        internal static string JOINT_JOG {
            get {
                return ResourceManager.GetString("JOINT_JOG", resourceCulture);
            }
        }
        
        internal static string LIN_JOG {
            get {
                return ResourceManager.GetString("LIN_JOG", resourceCulture);
            }
        }
        
        internal static string LINEAR_JOG {
            get {
                return ResourceManager.GetString("LINEAR_JOG", resourceCulture);
            }
        }
        
        internal static string LISTITEM_ADD_NEW {
            get {
                return ResourceManager.GetString("LISTITEM_ADD_NEW", resourceCulture);
            }
        }
        
        internal static string LISTITEM_NONAME {
            get {
                return ResourceManager.GetString("LISTITEM_NONAME", resourceCulture);
            }
        }
        
        internal static string MECHANISM_JOINT_JOG_LABEL {
            get {
                return ResourceManager.GetString("MECHANISM_JOINT_JOG_LABEL", resourceCulture);
            }
        }
        
        internal static string MECHANISM_LIN_JOG_LABEL {
            get {
                return ResourceManager.GetString("MECHANISM_LIN_JOG_LABEL", resourceCulture);
            }
        }
        
        internal static string MSG_CAPTION_REVERSE {
            get {
                return ResourceManager.GetString("MSG_CAPTION_REVERSE", resourceCulture);
            }
        }
        
        internal static string MSG_Q_REVERSE_CURVE {
            get {
                return ResourceManager.GetString("MSG_Q_REVERSE_CURVE", resourceCulture);
            }
        }
        
        internal static string OBJECT_PLACED {
            get {
                return ResourceManager.GetString("OBJECT_PLACED", resourceCulture);
            }
        }
        
        internal static string OBJECT_POSITIONED {
            get {
                return ResourceManager.GetString("OBJECT_POSITIONED", resourceCulture);
            }
        }
        
        internal static string OBJECT_ROTATED {
            get {
                return ResourceManager.GetString("OBJECT_ROTATED", resourceCulture);
            }
        }
        
        internal static string OBJECT_TYPE_SOLID {
            get {
                return ResourceManager.GetString("OBJECT_TYPE_SOLID", resourceCulture);
            }
        }
        
        internal static string OBJECT_TYPE_SURFACE {
            get {
                return ResourceManager.GetString("OBJECT_TYPE_SURFACE", resourceCulture);
            }
        }
        
        internal static string ORIENTATION_OF_USED {
            get {
                return ResourceManager.GetString("ORIENTATION_OF_USED", resourceCulture);
            }
        }
        
        internal static string PART_HAS_NO_GEOMETRY_ERROR {
            get {
                return ResourceManager.GetString("PART_HAS_NO_GEOMETRY_ERROR", resourceCulture);
            }
        }
        
        internal static string POSITION_OBJECT_TOOL_FAILED {
            get {
                return ResourceManager.GetString("POSITION_OBJECT_TOOL_FAILED", resourceCulture);
            }
        }
        
        internal static string ROTATE_AROUND {
            get {
                return ResourceManager.GetString("ROTATE_AROUND", resourceCulture);
            }
        }
        
        internal static string ROTATE_OBJECT_TOOL_FAILED {
            get {
                return ResourceManager.GetString("ROTATE_OBJECT_TOOL_FAILED", resourceCulture);
            }
        }
        
        internal static string SHOW_ARM_PLANES {
            get {
                return ResourceManager.GetString("SHOW_ARM_PLANES", resourceCulture);
            }
        }
        
        internal static string TEXT_2_POINT {
            get {
                return ResourceManager.GetString("TEXT_2_POINT", resourceCulture);
            }
        }
        
        internal static string TEXT_LOCAL {
            get {
                return ResourceManager.GetString("TEXT_LOCAL", resourceCulture);
            }
        }
        
        internal static string TEXT_PARENT {
            get {
                return ResourceManager.GetString("TEXT_PARENT", resourceCulture);
            }
        }
        
        internal static string TEXT_UCS {
            get {
                return ResourceManager.GetString("TEXT_UCS", resourceCulture);
            }
        }
        
        internal static string TEXT_USER_DEF_AXIS {
            get {
                return ResourceManager.GetString("TEXT_USER_DEF_AXIS", resourceCulture);
            }
        }
        
        internal static string TEXT_WORLD {
            get {
                return ResourceManager.GetString("TEXT_WORLD", resourceCulture);
            }
        }
    }
}
