/*
 * Holds one app entry from the manifest together with the live install, run and license state that
 * the launcher sets on it, and turns both into text, colours and flags for WPF bindings. Manifest
 * fields arrive through System.Text.Json by their snake_case names, while state and display
 * properties are marked JsonIgnore. Most setters raise PropertyChanged only when the value really
 * changes, and then also raise it for each computed property that reads that value, so bindings on
 * derived text stay current. Localized strings are read from I18n on each get, so after a language
 * switch RefreshLanguage has to be called to make bindings read them again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Windows.Media;
using Hub_Manager.Services;

namespace Hub_Manager.Models
{
    public class AppItem : INotifyPropertyChanged
    {
        [JsonPropertyName("id")]
        public string Id { get; set; } = "";

        private string _name = "";
        [JsonPropertyName("name")] 
        public string Name 
        { 
            get => _name; 
            set { if (_name != value) { _name = value; OnPropertyChanged(); } }
        }

        private string _description = "";
        [JsonPropertyName("description")] 
        public string Description 
        { 
            get => _description; 
            // Description is both the vi text and the last-resort fallback in DisplayDescription,
            // so a change here must refresh that binding too.
            set { if (_description != value) { _description = value; OnPropertyChanged(); OnPropertyChanged(nameof(DisplayDescription)); } }
        }

        private string _descriptionEn = "";
        [JsonPropertyName("english")] 
        public string DescriptionEn 
        { 
            get => _descriptionEn; 
            set { if (_descriptionEn != value) { _descriptionEn = value; OnPropertyChanged(); OnPropertyChanged(nameof(DisplayDescription)); } }
        }

        private string _descriptionZh = "";
        [JsonPropertyName("description_zh")] 
        public string DescriptionZh 
        { 
            get => _descriptionZh; 
            set { if (_descriptionZh != value) { _descriptionZh = value; OnPropertyChanged(); OnPropertyChanged(nameof(DisplayDescription)); } }
        }

        private string _descriptionRu = "";
        [JsonPropertyName("description_ru")] 
        public string DescriptionRu 
        { 
            get => _descriptionRu; 
            set { if (_descriptionRu != value) { _descriptionRu = value; OnPropertyChanged(); OnPropertyChanged(nameof(DisplayDescription)); } }
        }

        private string _descriptionKo = "";
        [JsonPropertyName("description_ko")] 
        public string DescriptionKo 
        { 
            get => _descriptionKo; 
            set { if (_descriptionKo != value) { _descriptionKo = value; OnPropertyChanged(); OnPropertyChanged(nameof(DisplayDescription)); } }
        }

        private string _mediaFolder = "";
        [JsonPropertyName("media_folder")] 
        public string MediaFolder 
        { 
            // An unset media_folder falls back to Name, so an empty folder and Name "X" give "X".
            // A later change to Name raises no event for MediaFolder.
            get => string.IsNullOrEmpty(_mediaFolder) ? Name : _mediaFolder;
            set { if (_mediaFolder != value) { _mediaFolder = value; OnPropertyChanged(); } }
        }
        
        [JsonIgnore]
        public string DisplayDescription
        {
            get
            {
                // Picks the text for the current language, then falls back to English, then to
                // Description, and finally to DescriptionZh. For example, with ru selected, a
                // blank DescriptionRu and DescriptionEn "Tune", the result is "Tune". If every
                // field is blank, the result is blank too.
                string desc = I18n.CurrentLang switch
                {
                    AppLang.vi => Description,
                    AppLang.ru => DescriptionRu,
                    AppLang.ko => DescriptionKo,
                    AppLang.zh => DescriptionZh,
                    _ => DescriptionEn
                };

                if (string.IsNullOrWhiteSpace(desc)) desc = DescriptionEn;
                if (string.IsNullOrWhiteSpace(desc)) desc = string.IsNullOrWhiteSpace(Description) ? DescriptionZh : Description;
                return desc;
            }
        }

        private string _relDir = "";
        [JsonPropertyName("rel_dir")] 
        public string RelDir 
        { 
            get => _relDir; 
            set { if (_relDir != value) { _relDir = value; OnPropertyChanged(); } }
        }

        private string _exe = "";
        [JsonPropertyName("exe")] 
        public string Exe 
        { 
            get => _exe; 
            set 
            { 
                if (_exe != value) 
                { 
                    _exe = value; 
                    OnPropertyChanged(); 
                    // Exe and ExeName fill each other in when the other is empty. With JSON exe
                    // "a.exe" followed by exe_name "b.exe", _exeName ends as "b.exe" but _exe
                    // stays "a.exe", and both getters return "a.exe".
                    if (string.IsNullOrEmpty(_exeName))
                    {
                        _exeName = value;
                        OnPropertyChanged(nameof(ExeName));
                    }
                } 
            }
        }

        private string _exeName = "";
        [JsonPropertyName("exe_name")] 
        public string ExeName 
        { 
            // A non-empty exe always wins over exe_name, whichever of the two was set last.
            get => string.IsNullOrEmpty(_exe) ? _exeName : _exe; 
            set 
            { 
                if (_exeName != value) 
                { 
                    _exeName = value; 
                    OnPropertyChanged(); 
                    if (string.IsNullOrEmpty(_exe))
                    {
                        _exe = value;
                        OnPropertyChanged(nameof(Exe));
                    }
                } 
            }
        }

        [JsonPropertyName("fallback_exe")] 
        public string FallbackExe { get; set; } = "";
        
        [JsonPropertyName("process_names")] 
        public List<string> ProcessNames { get; set; } = new();

        [JsonPropertyName("fallback_download_url")] 
        public string FallbackDownloadUrl { get; set; } = "";

        [JsonPropertyName("download_urls")] 
        public List<string> DownloadUrls { get; set; } = new();

        private bool _isComingSoon;
        [JsonPropertyName("is_coming_soon")] 
        public bool IsComingSoon 
        { 
            get => _isComingSoon; 
            // Coming-soon overrides every other state in the status, button, opacity and enabled
            // bindings, so all of them are raised here.
            set { if (_isComingSoon != value) { _isComingSoon = value; OnPropertyChanged(); OnPropertyChanged(nameof(StatusText)); OnPropertyChanged(nameof(StatusColor)); OnPropertyChanged(nameof(ActionButtonText)); OnPropertyChanged(nameof(ActionBackground)); OnPropertyChanged(nameof(IsActionEnabled)); OnPropertyChanged(nameof(NameOpacity)); } }
        }

        private bool _requiresLicense;
        [JsonPropertyName("requires_license")] 
        public bool RequiresLicense 
        { 
            get => _requiresLicense; 
            set { if (_requiresLicense != value) { _requiresLicense = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsLicenseLocked)); OnPropertyChanged(nameof(ShowDiscordTrialHint)); OnPropertyChanged(nameof(ActionButtonText)); OnPropertyChanged(nameof(ActionBackground)); OnPropertyChanged(nameof(InstallTooltip)); } }
        }

        private bool _isLicenseValid;
        [JsonIgnore]
        public bool IsLicenseValid
        {
            get => _isLicenseValid;
            set { if (_isLicenseValid != value) { _isLicenseValid = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsLicenseLocked)); OnPropertyChanged(nameof(ShowDiscordTrialHint)); OnPropertyChanged(nameof(ActionButtonText)); OnPropertyChanged(nameof(ActionBackground)); OnPropertyChanged(nameof(InstallTooltip)); } }
        }

        /// <summary>
        /// Uses the same condition as IsLicenseLocked, so the trial hint shows only on uninstalled,
        /// license-gated apps that lack a valid license.
        /// </summary>
        [JsonIgnore]
        public bool ShowDiscordTrialHint => !IsInstalled && RequiresLicense && !IsLicenseValid;

        [JsonIgnore]
        public string DiscordTrialHintText => I18n.Get("HINT_DISCORD_TRIAL");

        [JsonIgnore]
        public string DiscordTrialTooltip => I18n.Get("DISCORD_TRIAL_TOOLTIP");

        private bool _isCheckingLicense;
        [JsonIgnore]
        public bool IsCheckingLicense
        {
            get => _isCheckingLicense;
            // Only changes the button text inside the locked branch of ActionButtonText, so no
            // other binding is raised.
            set { if (_isCheckingLicense != value) { _isCheckingLicense = value; OnPropertyChanged(); OnPropertyChanged(nameof(ActionButtonText)); } }
        }

        /// <summary>
        /// An installed app is never locked, even when RequiresLicense is true and IsLicenseValid
        /// is false.
        /// </summary>
        [JsonIgnore]
        public bool IsLicenseLocked => !IsInstalled && RequiresLicense && !IsLicenseValid;

        private bool _isInstalled;
        [JsonIgnore] 
        public bool IsInstalled 
        { 
            get => _isInstalled; 
            // Installation status feeds almost every derived display property, so every one of
            // them is raised here.
            set { if (_isInstalled != value) { _isInstalled = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsLicenseLocked)); OnPropertyChanged(nameof(ShowDiscordTrialHint)); OnPropertyChanged(nameof(NameOpacity)); OnPropertyChanged(nameof(ActionButtonText)); OnPropertyChanged(nameof(ActionBackground)); OnPropertyChanged(nameof(IsActionEnabled)); OnPropertyChanged(nameof(StatusText)); OnPropertyChanged(nameof(StatusColor)); OnPropertyChanged(nameof(InstallTooltip)); } }
        }

        private bool _isRunning;
        [JsonIgnore] 
        public bool IsRunning 
        { 
            get => _isRunning; 
            set { if (_isRunning != value) { _isRunning = value; OnPropertyChanged(); OnPropertyChanged(nameof(StatusText)); OnPropertyChanged(nameof(ActionButtonText)); OnPropertyChanged(nameof(StatusColor)); OnPropertyChanged(nameof(ActionBackground)); OnPropertyChanged(nameof(MenuRunText)); } }
        }

        private bool _isInstalling;
        [JsonIgnore] 
        public bool IsInstalling 
        { 
            get => _isInstalling; 
            set { if (_isInstalling != value) { _isInstalling = value; OnPropertyChanged(); OnPropertyChanged(nameof(ActionButtonText)); OnPropertyChanged(nameof(ActionBackground)); OnPropertyChanged(nameof(IsActionEnabled)); } }
        }

        private int _installProgressPercent = 0;
        [JsonIgnore] 
        public int InstallProgressPercent 
        { 
            get => _installProgressPercent; 
            set { if (_installProgressPercent != value) { _installProgressPercent = value; OnPropertyChanged(); OnPropertyChanged(nameof(ActionButtonText)); } }
        }

        private string _installProgressText = "Installing...";
        [JsonIgnore]
        public string InstallProgressText
        {
            get => _installProgressText;
            set { if (_installProgressText != value) { _installProgressText = value; OnPropertyChanged(); OnPropertyChanged(nameof(ActionButtonText)); } }
        }

        /// <summary>
        /// This placeholder text is shown until the launcher sets a measured size.
        /// </summary>
        private string _appSizeText = "(0 Mb)";
        [JsonIgnore] 
        public string AppSizeText 
        { 
            get => _appSizeText; 
            set { if (_appSizeText != value) { _appSizeText = value; OnPropertyChanged(); } }
        }

        private string _type = "FREE";
        [JsonPropertyName("type")]
        public string Type 
        { 
            get => _type; 
            set { if (_type != value) { _type = value; OnPropertyChanged(); OnPropertyChanged(nameof(BadgeTypeText)); OnPropertyChanged(nameof(BadgeTypeColor)); OnPropertyChanged(nameof(BadgeTypeBackground)); OnPropertyChanged(nameof(BadgeTypeBorder)); } }
        }

        [JsonIgnore]
        public string BadgeTypeText => string.IsNullOrWhiteSpace(Type) ? "FREE" : Type.ToUpperInvariant();

        /// <summary>
        /// These colour strings are converted by WPF bindings. The eight-digit forms carry an alpha
        /// byte before the RGB digits.
        /// </summary>
        [JsonIgnore]
        public string BadgeTypeColor => BadgeTypeText == "PAID" ? "#f59e0b" : "#34d399";

        [JsonIgnore]
        public string BadgeTypeBackground => BadgeTypeText == "PAID" ? "#26451a03" : "#26064e3b";

        [JsonIgnore]
        public string BadgeTypeBorder => BadgeTypeText == "PAID" ? "#80f59e0b" : "#8034d399";

        private ImageSource? _appIconSource;
        [JsonIgnore]
        public ImageSource? AppIconSource
        {
            get => _appIconSource;
            set { if (_appIconSource != value) { _appIconSource = value; OnPropertyChanged(); } }
        }

        private int _pid = 0;
        [JsonIgnore]
        public int Pid
        {
            get => _pid;
            // Unlike the other setters, this one raises PropertyChanged on every assignment, even
            // when the value is the same.
            set { _pid = value; OnPropertyChanged(); }
        }



        private long _lastUsedTicks;
        [JsonIgnore]
        public long LastUsedTicks
        {
            get => _lastUsedTicks;
            set { if (_lastUsedTicks != value) { _lastUsedTicks = value; OnPropertyChanged(); } }
        }

        private string? _gameSupport;
        [JsonPropertyName("game_support")]
        public string GameSupport
        {
            get 
            { 
                // An explicit game_support value wins. Otherwise the Id is matched without regard
                // to case, and unknown ids default to "POE 1 & 2". A missing JSON key leaves
                // _gameSupport null, so the lookup table applies.
                if (!string.IsNullOrEmpty(_gameSupport)) return _gameSupport;
                return Id.ToLowerInvariant() switch
                {
                    "poe2_tune" => "POE 2",
                    "poe2_flask" => "POE 2",
                    "live_search" => "POE 1 & 2",
                    "poe_perf" => "POE 1 & 2",
                    "qol1" => "POE 1",
                    _ => "POE 1 & 2"
                };
            }
            set 
            { 
                if (_gameSupport != value) 
                { 
                    _gameSupport = value; 
                    OnPropertyChanged(); 
                    OnPropertyChanged(nameof(GameSupportBadgeColor));
                    OnPropertyChanged(nameof(GameSupportBadgeBackground));
                    OnPropertyChanged(nameof(GameSupportBadgeBorder));
                    OnPropertyChanged(nameof(GameSupportDisplay));
                } 
            }
        }

        [JsonIgnore]
        public string GameSupportDisplay
        {
            get
            {
                // Checks for the characters "1" and "2" anywhere in the string, so "POE 1 & 2" is
                // shortened to "POE 1&2". Any text containing both digits, such as "12", takes
                // this branch as well.
                if (GameSupport.Contains("1") && GameSupport.Contains("2")) return "POE 1&2";
                return GameSupport;
            }
        }

        [JsonIgnore]
        public string GameSupportBadgeColor
        {
            get
            {
                // There are three tiers: both digits present, only "2" present, and everything
                // else, which includes a lone "1" or no digit at all. The background and border
                // properties below use the same tests.
                if (GameSupport.Contains("1") && GameSupport.Contains("2")) return "#38bdf8";
                if (GameSupport.Contains("2")) return "#34d399";
                return "#f59e0b";
            }
        }

        [JsonIgnore]
        public string GameSupportBadgeBackground
        {
            get
            {
                if (GameSupport.Contains("1") && GameSupport.Contains("2")) return "#261e293b";
                if (GameSupport.Contains("2")) return "#26064e3b";
                return "#26451a03";
            }
        }

        [JsonIgnore]
        public string GameSupportBadgeBorder
        {
            get
            {
                if (GameSupport.Contains("1") && GameSupport.Contains("2")) return "#4D38bdf8";
                if (GameSupport.Contains("2")) return "#4D10b981";
                return "#4Df59e0b";
            }
        }

        private ImageSource? _gameSupportIconSource;
        [JsonIgnore]
        public ImageSource? GameSupportIconSource
        {
            get => _gameSupportIconSource;
            // The name is passed explicitly here, which raises the same name that CallerMemberName
            // would supply.
            set { if (_gameSupportIconSource != value) { _gameSupportIconSource = value; OnPropertyChanged(nameof(GameSupportIconSource)); } }
        }

        [JsonIgnore]
        public string ActionBackground
        {
            get
            {
                // States take precedence in this order: coming soon, installing, not installed
                // (license-locked or installable), running, ready. ActionButtonText uses the same
                // order, so the colour and the label always describe the same state. An
                // uninstalled app that is installing gets the installing colour.
                if (IsComingSoon) return "#334155";
                if (IsInstalling) return "#0284c7";
                if (!IsInstalled)
                {
                    if (RequiresLicense && !IsLicenseValid) return "#d97706";
                    return "#2563eb";
                }
                if (IsRunning) return "#22c55e";
                return "#16a34a";
            }
        }

        [JsonPropertyName("download_url")]
        public string DownloadUrl { get; set; } = "";

        /// <summary>
        /// Names are dimmed most for coming-soon apps (0.45), less for uninstalled apps (0.65), and
        /// shown at full opacity once installed.
        /// </summary>
        [JsonIgnore]
        public double NameOpacity => IsComingSoon ? 0.45 : (IsInstalled ? 1.0 : 0.65);

        /// <summary>
        /// Only installing and coming-soon disable the button. Locked and running apps stay
        /// clickable.
        /// </summary>
        [JsonIgnore]
        public bool IsActionEnabled => !IsInstalling && !IsComingSoon;

        [JsonIgnore]
        public string StatusText
        {
            get
            {
                // IsInstalling is not checked here, so an app that is mid-install shows the
                // not-installed status until IsInstalled is set.
                if (IsComingSoon) return I18n.Get("STATUS_COMING_SOON");
                if (!IsInstalled) return I18n.Get("STATUS_NOT_INSTALLED");
                if (!IsRunning) return I18n.Get("STATUS_READY");
                return I18n.Get("STATUS_RUNNING");
            }
        }

        [JsonIgnore]
        public string StatusColor
        {
            get
            {
                if (IsComingSoon) return "#a855f7"; // purple
                if (!IsInstalled) return "#64748B"; // gray
                if (!IsRunning) return "#38bdf8"; // blue
                return "#22c55e"; // green
            }
        }

        [JsonIgnore]
        public string ActionButtonText
        {
            get
            {
                if (IsComingSoon) return I18n.Get("ACTION_COMING_SOON");
                // The percentage fills placeholder {0} of the localized format string. For
                // example, InstallProgressPercent 42 is inserted as 42.
                if (IsInstalling) return string.Format(I18n.Get("ACTION_INSTALLING"), InstallProgressPercent);
                if (!IsInstalled) 
                {
                    if (RequiresLicense && !IsLicenseValid)
                    {
                        // While a license check is in progress, the label changes from the license
                        // action to the checking text.
                        return IsCheckingLicense ? I18n.Get("ACTION_CHECKING_LICENSE") : I18n.Get("ACTION_LICENSE");
                    }
                    return I18n.Get("ACTION_INSTALL");
                }
                if (IsRunning) return I18n.Get("ACTION_RUNNING");
                return I18n.Get("ACTION_RUN");
            }
        }

        [JsonIgnore]
        public string SupabaseTable
        {
            get
            {
                // Known ids map to fixed table names. Any other id keeps its original casing and
                // gets "_app_versions" appended, so "My_Tool" yields "My_Tool_app_versions".
                return Id.ToLowerInvariant() switch
                {
                    "poe2_tune" => "poe2_app_versions",
                    "poe2_flask" => "flask_2_app_versions",
                    "live_search" => "als_app_versions",
                    "poe_perf" => "POE_Performance_Engine_app_versions",
                    "qol1" => "qol1_app_versions",
                    _ => Id + "_app_versions"
                };
            }
        }

        [JsonIgnore] public string CardIconTooltip => I18n.Get("CARD_ICON_TOOLTIP");
        /// <summary>
        /// This depends on IsLicenseLocked, which is why the RequiresLicense, IsLicenseValid and
        /// IsInstalled setters all raise InstallTooltip.
        /// </summary>
        [JsonIgnore] public string InstallTooltip => IsLicenseLocked ? I18n.Get("LICENSE_TOOLTIP") : I18n.Get("INSTALL_TOOLTIP");
        [JsonIgnore] public string BadgeTypeTooltip => I18n.Get("BADGE_TYPE_TOOLTIP");

        [JsonIgnore] public string MenuRunText => IsRunning ? I18n.Get("MENU_FOCUS") : I18n.Get("MENU_RUN");
        [JsonIgnore] public string MenuOpenFolderText => I18n.Get("MENU_OPEN_FOLDER");
        [JsonIgnore] public string MenuStopText => I18n.Get("MENU_STOP");
        [JsonIgnore] public string MenuDeleteText => I18n.Get("MENU_DELETE");

        /// <summary>
        /// Raises every property whose getter reads I18n, so bindings fetch text in the new
        /// language. Badge and colour properties do not depend on the language and are left out.
        /// This must be called on each item after the language changes.
        /// </summary>
        public void RefreshLanguage()
        {
            OnPropertyChanged(nameof(DisplayDescription));
            OnPropertyChanged(nameof(StatusText));
            OnPropertyChanged(nameof(ActionButtonText));
            OnPropertyChanged(nameof(CardIconTooltip));
            OnPropertyChanged(nameof(InstallTooltip));
            OnPropertyChanged(nameof(BadgeTypeTooltip));
            OnPropertyChanged(nameof(MenuRunText));
            OnPropertyChanged(nameof(MenuOpenFolderText));
            OnPropertyChanged(nameof(MenuStopText));
            OnPropertyChanged(nameof(MenuDeleteText));
            OnPropertyChanged(nameof(DiscordTrialHintText));
            OnPropertyChanged(nameof(DiscordTrialTooltip));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// When called with no argument, CallerMemberName passes the calling property's name.
        /// PropertyChanged is null until a binding subscribes, hence the null-conditional invoke.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? name = null) => 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
