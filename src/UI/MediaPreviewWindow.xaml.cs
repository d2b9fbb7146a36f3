/*
 * Shows a floating, non-activating card that previews one app's screenshots and videos and
 * auto-advances while the pointer is away. SetApp loads a new app and its media list, and
 * DisplayCurrentImage renders the slide at _currentIndex, using a per-window bitmap cache for
 * images and the MediaElement for videos. Two dispatcher timers share the _isMouseOver flag: one
 * advances image slides every second, and the other raises DismissRequested 300 ms after the
 * pointer leaves. Hovering pauses rotation and cancels dismissal. Fullscreen opens a modal window
 * over the same list and index.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Hub_Manager.Core;
using Hub_Manager.Models;
using Hub_Manager.Services;

namespace Hub_Manager.UI
{
    /// <summary>
    /// Floating interactive media preview card rendered beside the Hub on hover.
    /// NoActivate window with full interactions (hover pause, button navigation, fullscreen, video playback).
    /// Renders each image lazily through a per-window cache of decoded slides.
    /// </summary>
    public partial class MediaPreviewWindow : Window
    {
        /// <summary>
        /// The GWL_EXSTYLE index and the WS_EX_NOACTIVATE bit are applied in OnSourceInitialized,
        /// so clicking the card does not make it the foreground window.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern IntPtr GetWindowLongPtr32(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// The export is chosen by pointer size: 32-bit user32 only exports GetWindowLong, while
        /// 64-bit processes need GetWindowLongPtr to read the full value.
        /// </summary>
        private static IntPtr GetWindowLong(IntPtr hWnd, int nIndex)
        {
            if (IntPtr.Size != 8)
                return GetWindowLongPtr32(hWnd, nIndex);
            else
                return GetWindowLongPtr64(hWnd, nIndex);
        }

        /// <summary>
        /// On 32-bit the new style is narrowed to int for SetWindowLong; on 64-bit the full
        /// pointer-sized value is passed through.
        /// </summary>
        private static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            if (IntPtr.Size != 8)
                return new IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
            else
                return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
        }

        private AppItem? _currentApp;
        private List<MediaFileItem> _mediaList = new List<MediaFileItem>();
        /// <summary>
        /// Index into _mediaList of the shown slide; SetApp resets it to 0 and DisplayCurrentImage
        /// resets it to 0 if it is out of range.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Set by the window's MouseEnter/MouseLeave handlers; gates autoplay, the advance after a
        /// video ends, and dismissal.
        /// </summary>
        private bool _isMouseOver;
        /// <summary>
        /// Drives image-only rotation; DisplayCurrentImage stops it on every slide change and
        /// restarts it only for images, so videos advance through MediaEnded instead.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _staticSlideTimer;
        private readonly System.Windows.Threading.DispatcherTimer _dismissTimer;

        /// <summary>
        /// Per-window cache holding decoded BitmapImages for the currently displayed
        /// app. Lives exactly as long as this window. Accessed only on the UI thread.
        /// Cleared in <see cref="ReleaseMedia"/>.
        /// </summary>
        private readonly Dictionary<string, BitmapImage> _currentSlideCache =
            new Dictionary<string, BitmapImage>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Fires when the dismiss delay elapses while the mouse is not over the preview.</summary>
        public event Action? DismissRequested;

        public AppItem? CurrentApp => _currentApp;
        public bool IsUserHovering => _isMouseOver;

        public MediaPreviewWindow()
        {
            InitializeComponent();

            _staticSlideTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1.0)
            };
            // Each tick re-checks hover and list size, so a tick that arrives just after the
            // pointer enters does nothing.
            _staticSlideTimer.Tick += (s, e) =>
            {
                if (!_isMouseOver && _mediaList.Count > 1)
                {
                    GoToNextImage();
                }
            };

            _dismissTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(300)
            };
            // Works as a one-shot: it stops itself on the first tick and fires only if the pointer
            // has not come back within the 300 ms.
            _dismissTimer.Tick += (s, e) =>
            {
                _dismissTimer.Stop();
                if (!_isMouseOver)
                {
                    DismissRequested?.Invoke();
                }
            };

            ApplyLanguage();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            try
            {
                var wih = new System.Windows.Interop.WindowInteropHelper(this);
                if (wih.Handle != IntPtr.Zero)
                {
                    // The flag is ORed into the existing extended style, so the other bits WPF set
                    // are kept; any failure is swallowed and the window simply activates normally.
                    long exStyle = GetWindowLong(wih.Handle, GWL_EXSTYLE).ToInt64();
                    exStyle |= WS_EX_NOACTIVATE;
                    SetWindowLong(wih.Handle, GWL_EXSTYLE, new IntPtr(exStyle));
                }
            }
            catch { }
        }

        /// <summary>
        /// ReleaseMedia runs first so the old app's video is closed and its cached bitmaps are
        /// dropped before the new list is shown. A null list becomes empty, which shows "0 / 0".
        /// </summary>
        public void SetApp(AppItem app, List<MediaFileItem> mediaList)
        {
            // Release any videos or heavy background resources from the previously-open preview
            ReleaseMedia();

            _currentApp = app;
            _mediaList = mediaList ?? new List<MediaFileItem>();
            _currentIndex = 0;

            TxtAppName.Text = app.Name;
            TxtGameSupport.Text = app.GameSupportDisplay;
            // The badge colours come from the app as colour strings and are parsed into brushes
            // here.
            TxtGameSupport.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(app.GameSupportBadgeColor));
            BdGameSupport.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(app.GameSupportBadgeBackground));
            BdGameSupport.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(app.GameSupportBadgeBorder));

            ApplyLanguage();

            DisplayCurrentImage();
        }

        /// <summary>Positions this preview to the right of (or, if no room, to the left of) the given Hub window.</summary>
        public void PositionBesideHub(Window hub)
        {
            if (hub == null)
            {
                return;
            }

            try
            {
                // WorkArea is the primary screen's area, excluding the taskbar.
                var screen = SystemParameters.WorkArea;
                const double gap = 8;
                double desiredX = hub.Left + hub.ActualWidth + gap;
                // Example: hub.Left=1200 with ActualWidth 400 gives 1608, and 1608+480 exceeds a
                // right edge of 1920. The card then tries the left side at 1200-480-8=712. If that
                // were below screen.Left, it would be pinned against the right edge instead.
                if (desiredX + Width > screen.Right)
                {
                    double leftAlt = hub.Left - Width - gap;
                    desiredX = leftAlt >= screen.Left ? leftAlt : Math.Max(screen.Left, screen.Right - Width);
                }
                Left = desiredX;
                double desiredY = hub.Top;
                // The top is aligned with the Hub, then pulled up just enough to keep the 340-high
                // card above the bottom of the work area.
                if (desiredY + Height > screen.Bottom)
                {
                    desiredY = Math.Max(screen.Top, screen.Bottom - Height);
                }
                Top = desiredY;
            }
            catch { /* non-critical */ }
        }

        private void DisplayCurrentImage()
        {
            // Stopping the timer first gives each new slide a full one-second interval and leaves
            // it stopped for videos.
            _staticSlideTimer.Stop();

            if (_mediaList.Count == 0)
            {
                ReleaseMedia();
                TxtCounter.Text = "0 / 0";
                return;
            }

            if (_currentIndex < 0 || _currentIndex >= _mediaList.Count)
                _currentIndex = 0;

            var mediaItem = _mediaList[_currentIndex];
            TxtCounter.Text = $"{_currentIndex + 1} / {_mediaList.Count}";

            try
            {
                if (mediaItem.IsVideo)
                {
                    ImgDisplay.Source = null;
                    ImgDisplay.Visibility = Visibility.Collapsed;
                    MediaVideoDisplay.Visibility = Visibility.Visible;

                    // The previous clip is stopped and closed before the new Source is set, so
                    // switching between two videos does not leave the old stream open.
                    try
                    {
                        MediaVideoDisplay.Stop();
                        MediaVideoDisplay.Close();
                    }
                    catch { }

                    MediaVideoDisplay.Source = new Uri(mediaItem.FilePath, UriKind.Absolute);
                    MediaVideoDisplay.Play();
                }
                else
                {
                    try
                    {
                        MediaVideoDisplay.Stop();
                        MediaVideoDisplay.Close();
                        MediaVideoDisplay.Source = null;
                        MediaVideoDisplay.Visibility = Visibility.Collapsed;
                    }
                    catch { }

                    ImgDisplay.Visibility = Visibility.Visible;

                    // Pull the displayed slide from a per-window cache so moving forward/back
                    // through the playlist does not decode the same file again.
                    BitmapImage? bmp;
                    // Cache keys are file paths compared without case, so paths that differ only
                    // in letter case share one decoded bitmap.
                    if (!_currentSlideCache.TryGetValue(mediaItem.FilePath, out bmp))
                    {
                        bmp = MediaService.LoadBitmapImageNoLock(mediaItem.FilePath);
                        // Failed loads are not cached, so a file that could not be decoded is
                        // tried again the next time its slide comes up.
                        if (bmp != null)
                        {
                            _currentSlideCache[mediaItem.FilePath] = bmp;
                        }
                    }

                    ImgDisplay.Source = bmp;

                    if (!_isMouseOver && _mediaList.Count > 1)
                    {
                        _staticSlideTimer.Start();
                    }
                }
            }
            catch (Exception)
            {
                // On a load failure rotation still resumes, so one bad file does not halt the
                // slideshow.
                if (!_isMouseOver && _mediaList.Count > 1)
                {
                    _staticSlideTimer.Start();
                }
            }
        }

        /// <summary>
        /// With several items and no hover, the card moves to the next item. Otherwise it rewinds
        /// and loops the same clip, which keeps a single video or a hovered video playing.
        /// </summary>
        private void MediaVideoDisplay_MediaEnded(object? sender, RoutedEventArgs e)
        {
            if (_mediaList.Count == 0) return;
            if (!_isMouseOver && _mediaList.Count > 1)
            {
                GoToNextImage();
                return;
            }
            try
            {
                MediaVideoDisplay.Position = TimeSpan.Zero;
                MediaVideoDisplay.Play();
            }
            catch { }
        }

        private void GoToNextImage()
        {
            if (_mediaList.Count <= 1) return;
            // The index wraps around: with 3 items, index 2 goes to (2+1)%3=0.
            _currentIndex = (_currentIndex + 1) % _mediaList.Count;
            DisplayCurrentImage();
        }

        private void GoToPrevImage()
        {
            if (_mediaList.Count <= 1) return;
            // Adding Count before the modulo avoids a negative index: from index 0 with 3 items,
            // (0-1+3)%3=2.
            _currentIndex = (_currentIndex - 1 + _mediaList.Count) % _mediaList.Count;
            DisplayCurrentImage();
        }

        private void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            GoToPrevImage();
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            GoToNextImage();
        }

        private void BtnFullscreen_Click(object sender, RoutedEventArgs e)
        {
            if (_currentApp == null || _mediaList.Count == 0) return;

            try
            {
                // The preview's video is paused while the modal fullscreen window is open.
                // ShowDialog blocks until that window closes, and then playback resumes here.
                if (_mediaList[_currentIndex].IsVideo)
                {
                    MediaVideoDisplay.Pause();
                }

                // Keep preview visible — do NOT close on fullscreen open
                var fsWin = new MediaFullscreenWindow(_currentApp, _mediaList, _currentIndex)
                {
                    Owner = this
                };
                fsWin.ShowDialog();

                if (_mediaList[_currentIndex].IsVideo)
                {
                    MediaVideoDisplay.Play();
                }
            }
            catch (Exception) { }
        }

        private void Window_MouseEnter(object? sender, MouseEventArgs e)
        {
            // Hovering cancels any pending dismissal and freezes rotation until MouseLeave.
            _isMouseOver = true;
            _dismissTimer.Stop();
            _staticSlideTimer.Stop();
            UpdateStatusText();
        }

        private void Window_MouseLeave(object? sender, MouseEventArgs e)
        {
            _isMouseOver = false;
            UpdateStatusText();
            // Only image slides restart the rotation timer; a video keeps playing and advances
            // through MediaEnded.
            if (_mediaList.Count > 1 && !_mediaList[_currentIndex].IsVideo)
            {
                _staticSlideTimer.Start();
            }

            // Stop followed by Start restarts the full 300 ms countdown instead of continuing an
            // earlier one.
            _dismissTimer.Stop();
            _dismissTimer.Start();
        }

        public void CancelDismiss()
        {
            _dismissTimer.Stop();
        }

        /// <summary>
        /// Lets outside code start the same dismissal countdown; the call does nothing while the
        /// pointer is over the card.
        /// </summary>
        public void TriggerDismissTimer()
        {
            if (!_isMouseOver)
            {
                _dismissTimer.Stop();
                _dismissTimer.Start();
            }
        }

        /// <summary>
        /// Stops rotation, drops every cached bitmap and closes the video. The image slot is then
        /// left visible and empty, ready for the next DisplayCurrentImage.
        /// </summary>
        public void ReleaseMedia()
        {
            try
            {
                _staticSlideTimer.Stop();
                // Drop references to decoded slides so memory can reclaim.
                _currentSlideCache.Clear();
                MediaVideoDisplay.Stop();
                MediaVideoDisplay.Close();
                MediaVideoDisplay.Source = null;
                MediaVideoDisplay.Visibility = Visibility.Collapsed;
                ImgDisplay.Source = null;
                ImgDisplay.Visibility = Visibility.Visible;
            }
            catch { }
        }

        /// <summary>
        /// Can be called repeatedly to refresh the tooltips and status text; each named element is
        /// null-checked before use.
        /// </summary>
        public void ApplyLanguage()
        {
            if (BtnFullscreen != null)
                BtnFullscreen.ToolTip = I18n.Get("PREVIEW_FULLSCREEN_TOOLTIP");
            if (BtnPrev != null)
                BtnPrev.ToolTip = I18n.Get("PREVIEW_PREV_TOOLTIP");
            if (BtnNext != null)
                BtnNext.ToolTip = I18n.Get("PREVIEW_NEXT_TOOLTIP");

            UpdateStatusText();
        }

        private void UpdateStatusText()
        {
            if (TxtStatus == null) return;
            // The status follows the hover flag: it shows the paused text while hovered and the
            // autoplay text otherwise.
            TxtStatus.Text = _isMouseOver
                ? I18n.Get("PREVIEW_STATUS_PAUSED")
                : I18n.Get("PREVIEW_STATUS_AUTOPLAY");
        }
    }
}
