namespace BeldaZa.Properties {
    
    
    /// <summary>
    ///   User settings (written by hand in the form the settings designer generates).
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>Saved window placements; null on first run.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::BeldaZa.Helper.WindowPlacements WindowPlacements {
            get {
                return ((global::BeldaZa.Helper.WindowPlacements)(this["WindowPlacements"]));
            }
            set {
                this["WindowPlacements"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SaveWindowPlacemenets {
            get {
                return ((bool)(this["SaveWindowPlacemenets"]));
            }
            set {
                this["SaveWindowPlacemenets"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoUploadOnExit {
            get {
                return ((bool)(this["AutoUploadOnExit"]));
            }
            set {
                this["AutoUploadOnExit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseOneDrive {
            get {
                return ((bool)(this["UseOneDrive"]));
            }
            set {
                this["UseOneDrive"] = value;
            }
        }
        
        /// <summary>Database backups kept in the cloud; 0 keeps all.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int CloudBackupsToKeep {
            get {
                return ((int)(this["CloudBackupsToKeep"]));
            }
            set {
                this["CloudBackupsToKeep"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExchangeLastFromCurrency {
            get {
                return ((string)(this["ExchangeLastFromCurrency"]));
            }
            set {
                this["ExchangeLastFromCurrency"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExchangeLastToCurrency {
            get {
                return ((string)(this["ExchangeLastToCurrency"]));
            }
            set {
                this["ExchangeLastToCurrency"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OccasionsTotalCurrency {
            get {
                return ((string)(this["OccasionsTotalCurrency"]));
            }
            set {
                this["OccasionsTotalCurrency"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Windows.Media.Color ListGridColorsMonday {
            get {
                return ((global::System.Windows.Media.Color)(this["ListGridColorsMonday"]));
            }
            set {
                this["ListGridColorsMonday"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Windows.Media.Color ListGridColorsTuesday {
            get {
                return ((global::System.Windows.Media.Color)(this["ListGridColorsTuesday"]));
            }
            set {
                this["ListGridColorsTuesday"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Windows.Media.Color ListGridColorsWednesday {
            get {
                return ((global::System.Windows.Media.Color)(this["ListGridColorsWednesday"]));
            }
            set {
                this["ListGridColorsWednesday"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Windows.Media.Color ListGridColorsThursday {
            get {
                return ((global::System.Windows.Media.Color)(this["ListGridColorsThursday"]));
            }
            set {
                this["ListGridColorsThursday"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Windows.Media.Color ListGridColorsFriday {
            get {
                return ((global::System.Windows.Media.Color)(this["ListGridColorsFriday"]));
            }
            set {
                this["ListGridColorsFriday"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FFFFF4E0")]
        public global::System.Windows.Media.Color ListGridColorsSaturday {
            get {
                return ((global::System.Windows.Media.Color)(this["ListGridColorsSaturday"]));
            }
            set {
                this["ListGridColorsSaturday"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FFFFE4E0")]
        public global::System.Windows.Media.Color ListGridColorsSunday {
            get {
                return ((global::System.Windows.Media.Color)(this["ListGridColorsSunday"]));
            }
            set {
                this["ListGridColorsSunday"] = value;
            }
        }
        
        /// <summary>Source of App.SpecialNumberInput (the numpad decimal key always types the decimal separator).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SpecialNumberInput {
            get {
                return ((bool)(this["SpecialNumberInput"]));
            }
            set {
                this["SpecialNumberInput"] = value;
            }
        }
    }
}
