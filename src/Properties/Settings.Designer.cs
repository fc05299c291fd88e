namespace DSP8_50_MVVM.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20, 20")]
        public global::System.Drawing.Point App_Location {
            get {
                return ((global::System.Drawing.Point)(this["App_Location"]));
            }
            set {
                this["App_Location"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Screen_Count {
            get {
                return ((int)(this["Screen_Count"]));
            }
            set {
                this["Screen_Count"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100, 100")]
        public global::System.Drawing.Point Plot_Location {
            get {
                return ((global::System.Drawing.Point)(this["Plot_Location"]));
            }
            set {
                this["Plot_Location"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("800,500")]
        public global::System.Windows.Size Plot_Size {
            get {
                return ((global::System.Windows.Size)(this["Plot_Size"]));
            }
            set {
                this["Plot_Size"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Show_Plot {
            get {
                return ((bool)(this["Show_Plot"]));
            }
            set {
                this["Show_Plot"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300,250")]
        public global::System.Windows.Size InputMeterSize {
            get {
                return ((global::System.Windows.Size)(this["InputMeterSize"]));
            }
            set {
                this["InputMeterSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100,100")]
        public global::System.Windows.Point InputMeterLocation {
            get {
                return ((global::System.Windows.Point)(this["InputMeterLocation"]));
            }
            set {
                this["InputMeterLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("350,250")]
        public global::System.Windows.Size InternalMeterSize {
            get {
                return ((global::System.Windows.Size)(this["InternalMeterSize"]));
            }
            set {
                this["InternalMeterSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("150,150")]
        public global::System.Windows.Point InternalMeterLocation {
            get {
                return ((global::System.Windows.Point)(this["InternalMeterLocation"]));
            }
            set {
                this["InternalMeterLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("350,250")]
        public global::System.Windows.Size OutputMeterSize {
            get {
                return ((global::System.Windows.Size)(this["OutputMeterSize"]));
            }
            set {
                this["OutputMeterSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200,200")]
        public global::System.Windows.Point OutputMeterLocation {
            get {
                return ((global::System.Windows.Point)(this["OutputMeterLocation"]));
            }
            set {
                this["OutputMeterLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastFile {
            get {
                return ((string)(this["LastFile"]));
            }
            set {
                this["LastFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PSC_Description {
            get {
                return ((string)(this["PSC_Description"]));
            }
            set {
                this["PSC_Description"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PSC_Date {
            get {
                return ((string)(this["PSC_Date"]));
            }
            set {
                this["PSC_Date"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Bluetooth_Name {
            get {
                return ((string)(this["Bluetooth_Name"]));
            }
            set {
                this["Bluetooth_Name"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Bluetooth_Version {
            get {
                return ((string)(this["Bluetooth_Version"]));
            }
            set {
                this["Bluetooth_Version"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Bluetooth_Date {
            get {
                return ((string)(this["Bluetooth_Date"]));
            }
            set {
                this["Bluetooth_Date"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public string Output_1_Brush {
            get {
                return ((string)(this["Output_1_Brush"]));
            }
            set {
                this["Output_1_Brush"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Orange")]
        public string Output_2_Brush {
            get {
                return ((string)(this["Output_2_Brush"]));
            }
            set {
                this["Output_2_Brush"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Yellow")]
        public string Output_3_Brush {
            get {
                return ((string)(this["Output_3_Brush"]));
            }
            set {
                this["Output_3_Brush"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LawnGreen")]
        public string Output_4_Brush {
            get {
                return ((string)(this["Output_4_Brush"]));
            }
            set {
                this["Output_4_Brush"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Cyan")]
        public string Output_5_Brush {
            get {
                return ((string)(this["Output_5_Brush"]));
            }
            set {
                this["Output_5_Brush"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DodgerBlue")]
        public string Output_6_Brush {
            get {
                return ((string)(this["Output_6_Brush"]));
            }
            set {
                this["Output_6_Brush"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Violet")]
        public string Output_7_Brush {
            get {
                return ((string)(this["Output_7_Brush"]));
            }
            set {
                this["Output_7_Brush"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public string Output_8_Brush {
            get {
                return ((string)(this["Output_8_Brush"]));
            }
            set {
                this["Output_8_Brush"] = value;
            }
        }
    }
}
