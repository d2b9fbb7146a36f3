/*
 * Runs a borderless licence dialog that shows the licence state for one app, or none when no app
 * is given, and lets the user recheck it with the server or activate it with a key. The
 * constructor seeds the activated state from LicenseService.GetLastResult, selects the combo item
 * for the current language and renders every text through ApplyLanguage. ApplyLanguage and the two
 * button handlers share IsLicenseActivated and LatestCheckResult, and UpdateStatusWithLicenseInfo
 * turns a result into the status line. A successful recheck or activation sets DialogResult to
 * true and closes the dialog, so it must be opened with ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Hub_Manager.Core;
using Hub_Manager.Models;
using Hub_Manager.Services;

namespace Hub_Manager.UI;

public partial class LicenseDialog : Window
{
    /// <summary>
    /// May be null, in which case a null id goes to every LicenseService call and a fixed fallback
    /// name is shown.
    /// </summary>
    public AppItem? TargetApp { get; set; }
    /// <summary>
    /// Read by the caller after the dialog closes; the close button returns it as the DialogResult.
    /// </summary>
    public bool IsLicenseActivated { get; private set; } = false;
    public LicenseCheckResult? LatestCheckResult { get; private set; }

    private string _currentLang = "en";
    /// <summary>
    /// Set while the combo selection is changed from code, so CboLang_SelectionChanged does not
    /// store the language or re-render.
    /// </summary>
    private bool _isInitializing = false;

    public LicenseDialog(AppItem? targetApp = null)
    {
        TargetApp = targetApp;
        InitializeComponent();

        // Only a valid stored result marks the dialog as activated; an invalid or missing one
        // leaves the unactivated status text.
        var lastRes = LicenseService.GetLastResult(TargetApp?.Id);
        if (lastRes != null && lastRes.IsValid)
        {
            IsLicenseActivated = true;
            LatestCheckResult = lastRes;
        }

        _currentLang = I18n.CurrentLangCode;
        SelectCurrentLanguageItem();
        ApplyLanguage();
    }

    /// <summary>
    /// Each table is looked up by the ComboBoxItem tags in the XAML; a key missing from one
    /// language falls back to English in GetText.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Dict = new()
    {
        ["vi"] = new()
        {
            ["title"]             = "KÍCH HOẠT BẢN QUYỀN",
            ["subtitle"]          = "Vui lòng kích hoạt để mở khóa tải về và sử dụng {0}",
            ["status_unactivated"] = "Trạng thái: Chưa kích hoạt hoặc đã hết hạn bản quyền.",
            ["status_checking"]   = "⏳ Đang kiểm tra trạng thái bản quyền từ máy chủ...",
            ["status_active"]     = "✔ Đã kích hoạt",
            ["status_lifetime"]   = "Thời hạn: Vĩnh viễn (Lifetime)",
            ["status_exp"]        = "Hạn dùng",
            ["status_days_left"]  = "Còn {0} ngày",
            ["status_slots"]      = "Tối đa: {0} Cửa sổ (Slots)",
            ["status_banned"]     = "⛔ Thiết bị này đã bị khóa trên hệ thống!",
            ["status_offline_error"] = "⚠ Không thể kết nối máy chủ bản quyền.",
            ["btn_recheck"]       = "Kiểm tra lại trạng thái bản quyền từ máy chủ",
            ["lbl_voucher"]       = "NHẬP MÃ THẺ KÍCH HOẠT / MÃ COMBO (KEY):",
            ["lbl_email"]         = "EMAIL QUẢN LÝ (Tùy chọn - Dùng để khôi phục):",
            ["btn_activate"]      = "🚀 KÍCH HOẠT NGAY",
            ["btn_activating"]    = "⏳ ĐANG XÁC THỰC...",
            ["msg_empty_key"]     = "⚠ Vui lòng nhập mã kích hoạt trước!",
        },
        ["en"] = new()
        {
            ["title"]             = "LICENSE ACTIVATION",
            ["subtitle"]          = "Please activate to unlock {0} download and features",
            ["status_unactivated"] = "Status: License is not activated or has expired.",
            ["status_checking"]   = "⏳ Checking license status from server...",
            ["status_active"]     = "✔ Activated",
            ["status_lifetime"]   = "Duration: Lifetime",
            ["status_exp"]        = "Expires",
            ["status_days_left"]  = "{0} days left",
            ["status_slots"]      = "Max: {0} Windows (Slots)",
            ["status_banned"]     = "⛔ This device has been banned!",
            ["status_offline_error"] = "⚠ Unable to connect to license server.",
            ["btn_recheck"]       = "Recheck license status from server",
            ["lbl_voucher"]       = "ENTER ACTIVATION KEY / COMBO VOUCHER:",
            ["lbl_email"]         = "RECOVERY EMAIL (Optional - For license recovery):",
            ["btn_activate"]      = "🚀 ACTIVATE NOW",
            ["btn_activating"]    = "⏳ VERIFYING...",
            ["msg_empty_key"]     = "⚠ Please enter an activation key first!",
        },
        ["ru"] = new()
        {
            ["title"]             = "АКТИВАЦИЯ ЛИЦЕНЗИИ",
            ["subtitle"]          = "Активируйте лицензию, чтобы разблокировать загрузку {0}",
            ["status_unactivated"] = "Статус: Лицензия не активирована или истекла.",
            ["status_checking"]   = "⏳ Проверка статуса лицензии на сервере...",
            ["status_active"]     = "✔ Активировано",
            ["status_lifetime"]   = "Срок: Навсегда (Lifetime)",
            ["status_exp"]        = "Истекает",
            ["status_days_left"]  = "Осталось {0} дн.",
            ["status_slots"]      = "Макс: {0} Окон (Слотов)",
            ["status_banned"]     = "⛔ Это устройство заблокировано в системе!",
            ["status_offline_error"] = "⚠ Не удалось подключиться к серверу лицензий.",
            ["btn_recheck"]       = "Повторно проверить статус лицензии на сервере",
            ["lbl_voucher"]       = "ВВЕДИТЕ КЛЮЧ АКТИВАЦИИ / КОМБО-КОД:",
            ["lbl_email"]         = "EMAIL ДЛЯ ВОССТАНОВЛЕНИЯ (Необязательно):",
            ["btn_activate"]      = "🚀 АКТИВИРОВАТЬ",
            ["btn_activating"]    = "⏳ ПРОВЕРКА...",
            ["msg_empty_key"]     = "⚠ Пожалуйста, сначала введите ключ активации!",
        },
        ["ko"] = new()
        {
            ["title"]             = "라이선스 활성화",
            ["subtitle"]          = "{0} 다운로드를 잠금 해제하려면 라이선스를 활성화하세요",
            ["status_unactivated"] = "상태: 라이선스가 활성화되지 않았거나 만료되었습니다.",
            ["status_checking"]   = "⏳ 서버에서 라이선스 상태 확인 중...",
            ["status_active"]     = "✔ 활성화됨",
            ["status_lifetime"]   = "기간: 영구제 (Lifetime)",
            ["status_exp"]        = "만료일",
            ["status_days_left"]  = "{0}일 남음",
            ["status_slots"]      = "최대: {0} 창 (슬롯)",
            ["status_banned"]     = "⛔ 이 기기는 시스템에서 차단되었습니다!",
            ["status_offline_error"] = "⚠ 라이선스 서버에 연결할 수 없습니다.",
            ["btn_recheck"]       = "서버에서 라이선스 상태 다시 확인",
            ["lbl_voucher"]       = "활성화 키 / 콤보 바우처 입력:",
            ["lbl_email"]         = "복구용 이메일 (선택 사항):",
            ["btn_activate"]      = "🚀 지금 활성화",
            ["btn_activating"]    = "⏳ 확인 중...",
            ["msg_empty_key"]     = "⚠ 먼저 활성화 키를 입력하세요!",
        },
        ["zh"] = new()
        {
            ["title"]             = "激活软件授权",
            ["subtitle"]          = "请激活授权以解锁 {0} 下载与全部功能",
            ["status_unactivated"] = "状态：尚未激活或授权已过期。",
            ["status_checking"]   = "⏳ 正在从服务器检查授权状态...",
            ["status_active"]     = "✔ 已激活",
            ["status_lifetime"]   = "期限：永久 (Lifetime)",
            ["status_exp"]        = "到期时间",
            ["status_days_left"]  = "剩余 {0} 天",
            ["status_slots"]      = "最大多开：{0} 窗口 (Slots)",
            ["status_banned"]     = "⛔ 此设备已被系统封禁！",
            ["status_offline_error"] = "⚠ 无法连接到授权服务器。",
            ["btn_recheck"]       = "重新从服务器检查授权状态",
            ["lbl_voucher"]       = "输入激活卡密 / 组合激活码 (KEY)：",
            ["lbl_email"]         = "绑定邮箱 (可选 - 用于找回授权)：",
            ["btn_activate"]      = "🚀 立即激活",
            ["btn_activating"]    = "⏳ 正在验证...",
            ["msg_empty_key"]     = "⚠ 请先输入激活码！",
        },
    };

    /// <summary>
    /// Looks in the current language first, then in English, and finally returns the key itself, so
    /// a typo shows the key instead of throwing.
    /// </summary>
    private string GetText(string key)
    {
        if (Dict.TryGetValue(_currentLang, out var langDict) && langDict.TryGetValue(key, out var val))
            return val;
        if (Dict["en"].TryGetValue(key, out var enVal))
            return enVal;
        return key;
    }

    /// <summary>
    /// Selects the item whose Tag matches _currentLang, or the first item when no tag matches, for
    /// example an unknown code.
    /// </summary>
    private void SelectCurrentLanguageItem()
    {
        _isInitializing = true;
        try
        {
            foreach (ComboBoxItem item in CboLang.Items)
            {
                if (item.Tag?.ToString() == _currentLang)
                {
                    CboLang.SelectedItem = item;
                    // Returning here still runs the finally block, so the guard flag is always
                    // cleared.
                    return;
                }
            }
            CboLang.SelectedIndex = 0;
        }
        finally
        {
            _isInitializing = false;
        }
    }

    private void CboLang_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (_isInitializing) return;
        if (CboLang.SelectedItem is ComboBoxItem item && item.Tag != null)
        {
            _currentLang = item.Tag.ToString() ?? "en";
            // Stores the choice through ProcessManager as well as in this dialog, and re-renders
            // all texts at once.
            App.ProcessManager.SetSelectedLanguage(_currentLang);
            ApplyLanguage();
        }
    }

    private void ApplyLanguage()
    {
        // The named controls are null until InitializeComponent has built them, so this skips work
        // if called too early.
        if (TxtTitle == null) return;

        var appName = TargetApp?.Name ?? "ExileSandbox";
        Title = GetText("title") + " - " + appName;
        TxtTitle.Text = GetText("title");
        // The subtitle template holds a {0} placeholder that receives the app name.
        TxtSubtitle.Text = string.Format(GetText("subtitle"), appName);

        // Both flags are needed: an activated state without a stored result falls back to the
        // unactivated text.
        if (IsLicenseActivated && LatestCheckResult != null)
        {
            UpdateStatusWithLicenseInfo(LatestCheckResult);
        }
        else
        {
            TxtStatus.Text = GetText("status_unactivated");
            TxtStatus.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 107, 107));
        }

        BtnRecheck.ToolTip  = GetText("btn_recheck");
        LblVoucher.Text     = GetText("lbl_voucher");
        LblEmail.Text       = GetText("lbl_email");
        BtnActivate.Content = GetText("btn_activate");
    }

    /// <summary>
    /// Picks one of three status layouts: lifetime, a parsed expiry date, or the raw expiry text.
    /// The text is green in every case, so it should only be called for an active licence.
    /// </summary>
    private void UpdateStatusWithLicenseInfo(LicenseCheckResult res)
    {
        TxtStatus.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 187, 106));
        
        var rawExp = (res.ExpirationDate ?? "").Trim();
        // Tries the invariant culture first and then the current culture, so both ISO dates and
        // locally formatted dates are accepted.
        bool isValidDate = System.DateTime.TryParse(rawExp, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsedDate) 
                           || System.DateTime.TryParse(rawExp, out parsedDate);
                           
        // A date that parses and is today or later always rules out lifetime. Otherwise the plan
        // counts as lifetime when DaysLeft is negative or the text is empty, "null", or contains
        // FREE or Lifetime in any case; for example an empty text gives "Activated | Duration:
        // Lifetime | Max: 3 Windows (Slots)" with MaxSlots 3.
        bool isLifetimePlan = !(isValidDate && parsedDate.Date >= System.DateTime.Today) && 
                              (res.DaysLeft < 0 || string.IsNullOrEmpty(rawExp) 
                               || rawExp.Equals("null", StringComparison.OrdinalIgnoreCase)
                               || rawExp.Contains("FREE", StringComparison.OrdinalIgnoreCase)
                               || rawExp.Contains("Lifetime", StringComparison.OrdinalIgnoreCase));

        string slotsText = string.Format(GetText("status_slots"), res.MaxSlots);

        if (isLifetimePlan)
        {
            TxtStatus.Text = $"{GetText("status_active")} | {GetText("status_lifetime")} | {slotsText}";
            return;
        }

        // For example "2030-06-15" with DaysLeft 12 shows "Expires: 15/06/2030 (12 days left)"; a
        // negative DaysLeft leaves out the bracketed part.
        if (isValidDate)
        {
            var dateStr = parsedDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            var remainingDays = res.DaysLeft >= 0 ? $" ({string.Format(GetText("status_days_left"), res.DaysLeft)})" : "";
            TxtStatus.Text = $"{GetText("status_active")} | {GetText("status_exp")}: {dateStr}{remainingDays} | {slotsText}";
            return;
        }

        // Reached when the text is not a date and not a lifetime marker, for example "TRIAL" with
        // DaysLeft 5 shows "Expires: TRIAL (5 days left)".
        var safeExpText = string.IsNullOrWhiteSpace(rawExp) ? "FREE MODE" : rawExp;
        var remain = res.DaysLeft >= 0 ? $" ({string.Format(GetText("status_days_left"), res.DaysLeft)})" : "";
        TxtStatus.Text = $"{GetText("status_active")} | {GetText("status_exp")}: {safeExpText}{remain} | {slotsText}";
    }

    private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove may only be called while the left button is down, so the check guards it.
        if (e.LeftButton == MouseButtonState.Pressed)
            DragMove();
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult on a window opened with ShowDialog also ends the modal loop, so the
        // caller gets true only when a licence was confirmed.
        DialogResult = IsLicenseActivated;
        Close();
    }

    private async void BtnRecheck_Click(object sender, RoutedEventArgs e)
    {
        // Disabled during the request so a second click cannot start a parallel check.
        BtnRecheck.IsEnabled = false;
        TxtStatus.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 195, 247));
        TxtStatus.Text = GetText("status_checking");

        try
        {
            var result = await Core.LicenseService.CheckAppLicenseAsync(TargetApp?.Id);
            if (result.IsValid)
            {
                LatestCheckResult = result;
                IsLicenseActivated = true;
                UpdateStatusWithLicenseInfo(result);
                // Leaves the green status visible for a moment before the dialog closes itself.
                await Task.Delay(700);
                // The user may have closed the dialog during the delay; a closed window takes no
                // DialogResult.
                if (!IsVisible) return;
                DialogResult = true;
                Close();
            }
            else
            {
                IsLicenseActivated = false;
                TxtStatus.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 107, 107));
                // A ban takes precedence over an error message; a result with neither shows the
                // plain unactivated text.
                if (result.IsBanned)
                    TxtStatus.Text = GetText("status_banned");
                else if (!string.IsNullOrEmpty(result.ErrorMessage))
                    TxtStatus.Text = GetText("status_offline_error") + " (" + result.ErrorMessage + ")";
                else
                    TxtStatus.Text = GetText("status_unactivated");
            }
        }
        finally
        {
            // Runs even after Close, so the button is never left disabled by a failed check.
            BtnRecheck.IsEnabled = true;
        }
    }

    private async void BtnActivate_Click(object sender, RoutedEventArgs e)
    {
        // The key is trimmed, so a key of only spaces counts as empty and no request is sent.
        var key = TxtVoucher.Text.Trim();
        if (string.IsNullOrEmpty(key))
        {
            // Orange marks this as an input warning, unlike the red used for server failures.
            TxtStatus.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 183, 77));
            TxtStatus.Text = GetText("msg_empty_key");
            return;
        }

        BtnActivate.IsEnabled = false;
        BtnActivate.Content = GetText("btn_activating");

        string? appId = TargetApp?.Id;
        // The e-mail is optional and may be passed as an empty string.
        var result = await Core.LicenseService.ActivateAppVoucherAsync(appId, key, TxtEmail.Text.Trim());
        if (result.Success)
        {
            TxtStatus.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 187, 106));
            TxtStatus.Text = result.Message;
            // Fetches a fresh status after activation so the caller sees the new expiry and slots
            // in LatestCheckResult; the result is stored whether or not it is valid.
            LatestCheckResult = await Core.LicenseService.CheckAppLicenseAsync(appId);
            // Keeps the server's success message on screen before the dialog closes.
            await Task.Delay(800);
            IsLicenseActivated = true;
            // The dialog may have been closed during the delay; a closed window takes no DialogResult.
            if (!IsVisible) return;
            DialogResult = true;
            Close();
        }
        else
        {
            TxtStatus.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 107, 107));
            TxtStatus.Text = result.Message;
            // Restores the button so the user can correct the key and try again.
            BtnActivate.IsEnabled = true;
            BtnActivate.Content = GetText("btn_activate");
        }
    }
}
