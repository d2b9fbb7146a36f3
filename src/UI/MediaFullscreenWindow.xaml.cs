/*
 * Shows an app's media items one at a time, full screen, with a counter and wrap-around paging by
 * buttons or arrow keys. DisplayCurrentImage switches between the Image and the MediaElement for
 * the item at _currentIndex, and videos restart from zero when they end. ReleaseMedia stops and
 * detaches both displays; it runs before every close path and again from the Closing handler.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Hub_Manager.Core;
using Hub_Manager.Models;
using Hub_Manager.Services;

namespace Hub_Manager.UI;

public partial class MediaFullscreenWindow : Window
{
    private readonly List<MediaFileItem> _mediaList;
    private int _currentIndex;
    private readonly AppItem _app;

    public MediaFullscreenWindow(AppItem app, List<MediaFileItem> mediaList, int startIndex = 0)
    {
        InitializeComponent();
        _app = app;
        _mediaList = mediaList;
        // Keeps the start index in range, for example 7 with five items becomes 4; an empty list
        // gives 0, and DisplayCurrentImage then shows nothing.
        _currentIndex = System.Math.Clamp(startIndex, 0, System.Math.Max(0, mediaList.Count - 1));

        TxtAppName.Text = app.Name;
        
        if (BtnClose != null) BtnClose.ToolTip = I18n.Get("PREVIEW_CLOSE_FULLSCREEN");
        if (BtnPrev != null) BtnPrev.ToolTip = I18n.Get("PREVIEW_PREV_TOOLTIP");
        if (BtnNext != null) BtnNext.ToolTip = I18n.Get("PREVIEW_NEXT_TOOLTIP");

        // Display waits for Loaded, so the first item is drawn only after the window's controls
        // are in place.
        Loaded += (s, e) => DisplayCurrentImage();
        Closing += (s, e) => ReleaseMedia();
    }

    private void ReleaseMedia()
    {
        try
        {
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
    /// Only one of the two displays is visible at a time. Any failure, such as a relative path that
    /// cannot form an absolute Uri, is swallowed and leaves the counter updated.
    /// </summary>
    private void DisplayCurrentImage()
    {
        if (_mediaList is not { Count: > 0 }) return;

        var item = _mediaList[_currentIndex];
        TxtCounter.Text = $"{_currentIndex + 1} / {_mediaList.Count}";

        try
        {
            if (item.IsVideo)
            {
                ImgDisplay.Source = null;
                ImgDisplay.Visibility = Visibility.Collapsed;
                
                // Stops any previous video first, so switching from one video to another does not
                // keep the old stream open.
                try 
                { 
                    MediaVideoDisplay.Stop(); 
                    MediaVideoDisplay.Close(); 
                } 
                catch { }
                
                MediaVideoDisplay.Visibility = Visibility.Visible;
                MediaVideoDisplay.Source = new System.Uri(item.FilePath, System.UriKind.Absolute);
                MediaVideoDisplay.Play();
            }
            else
            {
                MediaVideoDisplay.Stop();
                MediaVideoDisplay.Close();
                
                MediaVideoDisplay.Source = null;
                MediaVideoDisplay.Visibility = Visibility.Collapsed;
                
                ImgDisplay.Visibility = Visibility.Visible;
                ImgDisplay.Source = MediaService.LoadBitmapImageNoLock(item.FilePath);
            }
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Restarting from zero makes every video loop; the XAML sets LoadedBehavior to Manual, which
    /// lets Play be called from code.
    /// </summary>
    private void MediaVideoDisplay_MediaEnded(object sender, RoutedEventArgs e)
    {
        try
        {
            MediaVideoDisplay.Position = System.TimeSpan.Zero;
            MediaVideoDisplay.Play();
        }
        catch { }
    }

    private void BtnPrev_Click(object sender, RoutedEventArgs e)
    {
        if (_mediaList.Count <= 1) return;
        // Adding the count before the modulo wraps backwards, for example index 0 of 5 becomes 4.
        _currentIndex = (_currentIndex - 1 + _mediaList.Count) % _mediaList.Count;
        DisplayCurrentImage();
    }

    private void BtnNext_Click(object sender, RoutedEventArgs e)
    {
        if (_mediaList.Count <= 1) return;
        _currentIndex = (_currentIndex + 1) % _mediaList.Count;
        DisplayCurrentImage();
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        ReleaseMedia();
        Close();
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            ReleaseMedia();
            Close();
        }
        else if (e.Key == Key.Left)
            BtnPrev_Click(this, new RoutedEventArgs());
        else if (e.Key == Key.Right)
            BtnNext_Click(this, new RoutedEventArgs());
    }

    private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // True only when the click lands on the dark backdrop itself, not on the image, video,
        // text or buttons.
        if (e.OriginalSource == sender)
        {
            ReleaseMedia();
            Close();
        }
    }
}
