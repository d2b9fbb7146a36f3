/*
 * The hub window. It lists the catalog's apps, filters them by search text and game version, and
 * runs each row's action: licence dialog for locked apps, install for missing ones, run or focus
 * for installed ones. A context menu runs, opens, stops or deletes an app. At start it checks the
 * licences of licence-gated apps, warns when the launcher runs outside the recommended folder and
 * looks for a newer hub; a timer keeps installed and running states current. Hovering a row shows
 * the media preview beside the hub unless the picture toggle turns it off. The close button only
 * hides the hub; a SHOW command over IPC brings it back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Hub_Manager.Core;
using Hub_Manager.Models;
using Hub_Manager.Services;

namespace Hub_Manager.UI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Compared with the version_code of the newest hub release on the app-info server.
        /// </summary>
        private const int HubVersionCode = 1;
        private const string WebsiteUrl = "https://apphub.example";
        private const string DiscordUrl = "https://discord.com";

        /// <summary>
        /// The folders that WARN_UNSAFE_DIR_MSG recommends; running from anywhere else warns.
        /// </summary>
        private static readonly string[] RecommendedDirs = new[] { @"C:\", @"D:\" }.Select(d => d + new SuiteManifest().SuiteName).ToArray();

        private readonly List<AppItem> _apps = AppCatalog.GetDefaultApps();
        private readonly AppInstallerService _installer = new AppInstallerService();
        private readonly ICollectionView _view;
        private readonly DispatcherTimer _stateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        private MediaPreviewWindow? _preview;
        private bool _isInitializing = true;

        public MainWindow()
        {
            InitializeComponent();

            AppList.ItemsSource = _apps;
            _view = CollectionViewSource.GetDefaultView(_apps);
            _view.Filter = MatchesFilters;

            string code = I18n.CurrentLangCode;
            CboLang.SelectedItem = CboLang.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string)i.Tag == code);
            _isInitializing = false;

            I18n.LanguageChanged += OnLanguageChanged;
            ApplyLanguage();

            _stateTimer.Tick += (s, e) => App.ProcessManager.RefreshStates(_apps);
            App.ProcessManager.RefreshStates(_apps);
            _stateTimer.Start();

            Loaded += MainWindow_Loaded;
            Deactivated += (s, e) => _preview?.TriggerDismissTimer();
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WarnIfUnsafeDir();
            var checks = _apps.Where(a => a.RequiresLicense).Select(CheckLicenseAsync).ToList();
            await CheckHubUpdateAsync();
            await Task.WhenAll(checks);
        }

        /// <summary>Shows the hub again where it was.</summary>
        public void ShowHub()
        {
            Show();
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
            Activate();
        }

        /// <summary>Shows the hub centred on the given screen point.</summary>
        public void ShowHubAt(double x, double y)
        {
            Left = x - Width / 2;
            Top = y - Height / 2;
            ShowHub();
        }

        private void ApplyLanguage()
        {
            Title = I18n.Get("APP_TITLE");
            TxtTitle.Text = Title;
            TxtSearchPlaceholder.Text = I18n.Get("SEARCH_PLACEHOLDER");
            BtnFilterPoe1.ToolTip = I18n.Get("FILTER_POE1_TOOLTIP");
            BtnFilterPoe2.ToolTip = I18n.Get("FILTER_POE2_TOOLTIP");
            BtnClose.ToolTip = I18n.Get("BTN_CLOSE_TOOLTIP");
            BtnHidePic.ToolTip = I18n.Get("HIDE_PIC_TOOLTIP");
            BtnWebsite.ToolTip = I18n.Get("FOOTER_WEBSITE_TOOLTIP");
            BtnDiscord.ToolTip = I18n.Get("FOOTER_DISCORD_TOOLTIP");
            TxtEmptyTitle.Text = I18n.Get("EMPTY_STATE_TITLE");
            TxtEmptySubtitle.Text = I18n.Get("EMPTY_STATE_SUBTITLE");
        }

        private void OnLanguageChanged()
        {
            foreach (var app in _apps) app.RefreshLanguage();
            ApplyLanguage();
            _preview?.ApplyLanguage();
        }

        private void CboLang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isInitializing) return;
            if (CboLang.SelectedItem is ComboBoxItem item && item.Tag != null)
            {
                App.ProcessManager.SetSelectedLanguage(item.Tag.ToString() ?? "en");
            }
        }

        /// <summary>
        /// Search text must appear in the name or description; a checked POE 1 or POE 2 filter
        /// requires that digit in GameSupport.
        /// </summary>
        private bool MatchesFilters(object item)
        {
            var app = (AppItem)item;
            string text = TxtSearch.Text.Trim();
            if (text.Length > 0
                && !app.Name.Contains(text, StringComparison.OrdinalIgnoreCase)
                && !app.DisplayDescription.Contains(text, StringComparison.OrdinalIgnoreCase)) return false;
            if (BtnFilterPoe1.IsChecked == true && !app.GameSupport.Contains('1')) return false;
            if (BtnFilterPoe2.IsChecked == true && !app.GameSupport.Contains('2')) return false;
            return true;
        }

        private void ApplyFilters()
        {
            _view.Refresh();
            EmptyState.Visibility = _view.IsEmpty ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtSearchPlaceholder.Visibility = TxtSearch.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            ApplyFilters();
        }

        private void Filter_Click(object sender, RoutedEventArgs e) => ApplyFilters();

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            HidePreview();
            Hide();
        }

        private async Task CheckLicenseAsync(AppItem app)
        {
            app.IsCheckingLicense = true;
            try
            {
                var result = await LicenseService.CheckAppLicenseAsync(app.Id);
                app.IsLicenseValid = result.IsValid;
            }
            catch
            {
                app.IsLicenseValid = false;
            }
            finally
            {
                app.IsCheckingLicense = false;
            }
        }

        private void WarnIfUnsafeDir()
        {
            string dir = AppContext.BaseDirectory;
            if (RecommendedDirs.Any(d => dir.StartsWith(d, StringComparison.OrdinalIgnoreCase))) return;
            ModernDialog.Show(I18n.Get("WARN_UNSAFE_DIR_MSG"), I18n.Get("WARN_UNSAFE_DIR_TITLE"), "warning", this);
        }

        /// <summary>
        /// Offers a newer hub and hands its download URL to the updater beside the launcher, then
        /// exits so the updater can replace the hub's files.
        /// </summary>
        private async Task CheckHubUpdateAsync()
        {
            var (hasUpdate, versionName, downloadUrl, changelog) = await _installer.CheckHubUpdateAsync(HubVersionCode);
            if (!hasUpdate) return;
            string title = I18n.Get("UPDATE_TITLE");
            if (!ModernDialog.ShowConfirm(I18n.Get("UPDATE_MSG", versionName, changelog), title, "info", this, I18n.Get("UPDATE_OK_BTN"))) return;

            if (string.IsNullOrWhiteSpace(downloadUrl))
            {
                ModernDialog.Show(I18n.Get("UPDATE_NO_URL"), title, "error", this);
                return;
            }
            string updater = Path.Combine(AppContext.BaseDirectory, new SuiteManifest().UpdaterPath);
            if (!File.Exists(updater))
            {
                ModernDialog.Show(I18n.Get("UPDATE_NO_UPDATER"), title, "error", this);
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo(updater, $"\"{downloadUrl}\"") { UseShellExecute = true });
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ModernDialog.Show(I18n.Get("UPDATE_LAUNCH_ERROR") + ex.Message, title, "error", this);
            }
        }

        private static AppItem? AppOf(object sender) => (sender as FrameworkElement)?.DataContext as AppItem;

        private async void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            var app = AppOf(sender);
            if (app == null || app.IsComingSoon) return;

            if (app.IsLicenseLocked)
            {
                var dialog = new LicenseDialog(app) { Owner = this };
                dialog.ShowDialog();
                if (dialog.IsLicenseActivated) app.IsLicenseValid = true;
            }
            else if (!app.IsInstalled)
            {
                await InstallAsync(app);
            }
            else
            {
                RunOrFocus(app);
            }
        }

        /// <summary>
        /// Puts the server's download URL before the catalog's mirrors and installs into the app's
        /// folder under the launcher, showing the progress on the row.
        /// </summary>
        private async Task InstallAsync(AppItem app)
        {
            app.IsInstalling = true;
            app.InstallProgressPercent = 0;
            app.InstallProgressText = I18n.Get("INSTALL_CONNECTING");
            try
            {
                string? url = await _installer.GetDownloadUrlAsync(app);
                if (!string.IsNullOrWhiteSpace(url) && !app.DownloadUrls.Contains(url)) app.DownloadUrls.Insert(0, url);

                await _installer.InstallAppAsync(app, App.ProcessManager.GetAppDir(app), pct =>
                {
                    app.InstallProgressPercent = pct;
                    app.InstallProgressText = pct == 0 ? I18n.Get("INSTALL_CONNECTING")
                        : pct < 99 ? I18n.Get("INSTALL_DOWNLOADING", pct)
                        : I18n.Get("INSTALL_EXTRACTING");
                });
            }
            catch (Exception ex)
            {
                ModernDialog.Show(I18n.Get("INSTALL_ERR_MSG", app.Name, ex.Message), I18n.Get("INSTALL_ERR_TITLE"), "error", this);
            }
            finally
            {
                app.IsInstalling = false;
                App.ProcessManager.RefreshStates(_apps);
            }
        }

        private void RunOrFocus(AppItem app)
        {
            try
            {
                if (app.IsRunning) App.ProcessManager.FocusApp(app);
                else App.ProcessManager.LaunchApp(app);
            }
            catch (FileNotFoundException ex)
            {
                ModernDialog.Show(I18n.Get("ERR_EXE_NOT_FOUND", ex.FileName ?? ex.Message), I18n.Get("ERR_TITLE"), "error", this);
            }
            catch (Exception ex)
            {
                ModernDialog.Show(I18n.Get("ERR_LAUNCH_APP", ex.Message), I18n.Get("ERR_TITLE"), "error", this);
            }
        }

        private void MenuRun_Click(object sender, RoutedEventArgs e)
        {
            var app = AppOf(sender);
            if (app != null) RunOrFocus(app);
        }

        private void MenuOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            var app = AppOf(sender);
            if (app == null) return;
            string dir = App.ProcessManager.GetAppDir(app);
            if (Directory.Exists(dir)) OpenInShell(dir);
        }

        private void MenuStop_Click(object sender, RoutedEventArgs e)
        {
            var app = AppOf(sender);
            if (app == null) return;
            try
            {
                App.ProcessManager.StopApp(app);
            }
            catch (Exception ex)
            {
                ModernDialog.Show(I18n.Get("ERR_STOP_APP", ex.Message), I18n.Get("ERR_TITLE"), "error", this);
            }
        }

        private void MenuDelete_Click(object sender, RoutedEventArgs e)
        {
            var app = AppOf(sender);
            if (app == null) return;
            string dir = App.ProcessManager.GetAppDir(app);
            if (!ModernDialog.ShowConfirm(I18n.Get("CONFIRM_DELETE_FOLDER_MSG", app.Name, dir), I18n.Get("CONFIRM_DELETE_TITLE"), "warning", this,
                    I18n.Get("DELETE_OK"), I18n.Get("DELETE_CANCEL"))) return;
            try
            {
                if (app.IsRunning) App.ProcessManager.StopApp(app);
                App.ProcessManager.DeleteApp(app);
            }
            catch
            {
                ModernDialog.Show(I18n.Get("DELETE_ERR_MSG", app.Name), I18n.Get("DELETE_ERR_TITLE"), "error", this);
            }
            App.ProcessManager.RefreshStates(_apps);
        }

        private void AppRow_MouseEnter(object sender, MouseEventArgs e)
        {
            var app = AppOf(sender);
            if (app == null || BtnHidePic.IsChecked == true) return;
            if (_preview == null)
            {
                _preview = new MediaPreviewWindow();
                _preview.DismissRequested += HidePreview;
            }
            _preview.CancelDismiss();
            if (_preview.CurrentApp != app) _preview.SetApp(app, MediaService.GetAppMediaFiles(app));
            _preview.PositionBesideHub(this);
            _preview.Show();
        }

        private void AppRow_MouseLeave(object sender, MouseEventArgs e) => _preview?.TriggerDismissTimer();

        private void HidePreview()
        {
            if (_preview == null) return;
            _preview.ReleaseMedia();
            _preview.Close();
            _preview = null;
        }

        /// <summary>
        /// Turning previews off closes the open one and centres the hub on the work area.
        /// </summary>
        private void BtnHidePic_Click(object sender, RoutedEventArgs e)
        {
            if (BtnHidePic.IsChecked != true) return;
            HidePreview();
            var area = SystemParameters.WorkArea;
            Left = area.Left + (area.Width - ActualWidth) / 2;
            Top = area.Top + (area.Height - ActualHeight) / 2;
        }

        private void BtnWebsite_Click(object sender, RoutedEventArgs e) => OpenInShell(WebsiteUrl);

        private void BtnDiscord_Click(object sender, RoutedEventArgs e) => OpenInShell(DiscordUrl);

        private void DiscordHint_Click(object sender, MouseButtonEventArgs e) => OpenInShell(DiscordUrl);

        private static void OpenInShell(string target)
        {
            try { Process.Start(new ProcessStartInfo(target) { UseShellExecute = true }); } catch { }
        }

        protected override void OnClosed(EventArgs e)
        {
            _stateTimer.Stop();
            I18n.LanguageChanged -= OnLanguageChanged;
            HidePreview();
            base.OnClosed(e);
        }
    }
}
