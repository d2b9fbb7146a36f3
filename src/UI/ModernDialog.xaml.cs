/*
 * Shows a borderless message or confirmation window whose title, icon and button captions fall
 * back to localized defaults. The static Show and ShowConfirm helpers marshal onto the application
 * dispatcher, center the dialog over a visible owner or the screen, and block until it closes.
 * ShowConfirm returns Result, which only the OK button sets to true.
 */
using System.Windows;
using Hub_Manager.Services;

namespace Hub_Manager.UI
{
    public partial class ModernDialog : Window
    {
        /// <summary>
        /// Stays false unless OK is clicked, so closing the dialog any other way counts as a
        /// refusal.
        /// </summary>
        public bool Result { get; private set; }

        public ModernDialog(string message, string? title = null, bool isConfirm = false, string iconType = "info", string? okText = null, string? cancelText = null)
        {
            InitializeComponent();

            // A null or empty title falls back to the confirm title or the default title,
            // depending on the mode.
            string resolvedTitle = !string.IsNullOrEmpty(title) ? title : I18n.Get(isConfirm ? "DIALOG_CONFIRM_TITLE" : "DIALOG_DEFAULT_TITLE");
            this.Title = resolvedTitle;
            TxtTitle.Text = resolvedTitle;
            TxtMessage.Text = message;

            // Any iconType other than error, warning or success, including unknown strings, gets
            // the info glyph.
            if (iconType == "error")
            {
                TxtIcon.Text = "⛔";
            }
            else if (iconType == "warning")
            {
                TxtIcon.Text = "⚠️";
            }
            else if (iconType == "success")
            {
                TxtIcon.Text = "✅";
            }
            else
            {
                TxtIcon.Text = "ℹ️";
            }

            // Confirm mode shows Cancel and labels OK with the OK text. Message mode hides Cancel
            // and labels the single button with the close text unless okText is given.
            if (isConfirm)
            {
                BtnCancel.Visibility = Visibility.Visible;
                BtnCancel.Content = !string.IsNullOrEmpty(cancelText) ? cancelText : I18n.Get("DIALOG_CANCEL");
                BtnOk.Content = !string.IsNullOrEmpty(okText) ? okText : I18n.Get("DIALOG_OK");
            }
            else
            {
                BtnCancel.Visibility = Visibility.Collapsed;
                BtnOk.Content = !string.IsNullOrEmpty(okText) ? okText : I18n.Get("DIALOG_CLOSE");
            }

            // Make window draggable
            this.MouseDown += (s, e) =>
            {
                // Pressing the left button anywhere on the chromeless window starts a drag, which
                // stands in for the missing title bar; DragMove needs the left button held.
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            };
        }

        /// <summary>
        /// Runs synchronously on the UI dispatcher; when there is no current Application, nothing
        /// is shown.
        /// </summary>
        public static void Show(string message, string? title = null, string iconType = "info", Window? owner = null)
        {
            var app = Application.Current;
            app?.Dispatcher?.Invoke(() =>
            {
                var dialog = new ModernDialog(message, title, isConfirm: false, iconType);
                
                // Only a visible owner is used for centering; otherwise the dialog has no owner
                // and is centered on the screen.
                Window? target = owner ?? app?.MainWindow;
                if (target != null && target.IsVisible)
                {
                    dialog.Owner = target;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    dialog.Owner = null;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                dialog.ShowDialog();
            });
        }

        public static bool ShowConfirm(string message, string? title = null, string iconType = "info", Window? owner = null, string? okText = null, string? cancelText = null)
        {
            // The result is null when there is no Application or dispatcher, and the ?? turns that
            // into false.
            return Application.Current?.Dispatcher?.Invoke(() =>
            {
                var dialog = new ModernDialog(message, title, isConfirm: true, iconType, okText, cancelText);
                
                Window? target = owner ?? Application.Current?.MainWindow;
                if (target != null && target.IsVisible)
                {
                    dialog.Owner = target;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    dialog.Owner = null;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                dialog.ShowDialog();
                return dialog.Result;
            }) ?? false;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            this.Close();
        }
    }
}
