/*
 * Holds every interface string in five languages and turns a key plus optional values into the
 * text for the current or a chosen language. Callers set CurrentLang, usually from a code read
 * through ParseLangCode, and then fetch text with Get. Setting a different language raises
 * LanguageChanged, so listeners can fetch their strings again. Get hands the shared language to
 * GetForLang, which looks the key up in the Translations table, picks the tuple slot for that
 * language and fills in any values. All state is static and shared by the whole process.
 */
using System;
using System.Collections.Generic;

namespace Hub_Manager.Services
{
    /// <summary>
    /// Static, so the selected language is a single process-wide setting and there is no instance
    /// to create or pass around.
    /// </summary>
    public static class I18n
    {
        /// <summary>
        /// Raised synchronously on the thread that assigns CurrentLang, with no arguments, so
        /// handlers read CurrentLang or call Get themselves. As a static event it keeps each
        /// handler's target reachable until that handler is removed.
        /// </summary>
        public static event Action? LanguageChanged;

        /// <summary>
        /// Starts as English, so Get works before any language has been chosen.
        /// </summary>
        private static AppLang _currentLang = AppLang.en;
        /// <summary>
        /// The language that Get uses for every lookup that does not name one.
        /// </summary>
        public static AppLang CurrentLang
        {
            get => _currentLang;
            // Assigning the value it already holds does nothing, so repeated saves or reloads of
            // the same setting do not make listeners rebuild their text.
            set
            {
                if (_currentLang != value)
                {
                    _currentLang = value;
                    // The field is updated before the event fires, so a handler that calls Get
                    // already receives text in the new language. If there are no subscribers, the
                    // null-conditional call skips the event.
                    LanguageChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Short code of the current language, meant to be read back through ParseLangCode. For the
        /// five languages handled here, ParseLangCode(CurrentLangCode) returns CurrentLang again,
        /// so the code can be stored and restored without loss.
        /// </summary>
        public static string CurrentLangCode
        {
            get
            {
                // Any AppLang value without its own arm falls to "en", the same fallback
                // GetForLang uses when it picks a tuple slot.
                return _currentLang switch
                {
                    AppLang.vi => "vi",
                    AppLang.ru => "ru",
                    AppLang.ko => "ko",
                    AppLang.zh => "zh",
                    _ => "en",
                };
            }
        }

        /// <summary>
        /// Turns a stored or user-supplied code into an AppLang and never throws. Input that cannot
        /// be matched gives English, so a missing or corrupt setting still leaves a usable
        /// language.
        /// </summary>
        public static AppLang ParseLangCode(string? code)
        {
            // A null code becomes an empty string, and the code is trimmed and lower-cased without
            // regard to culture before matching. For example, " VI " gives vi, "Zh" gives zh, and
            // null, "" or "fr" all give en.
            return (code ?? "").Trim().ToLowerInvariant() switch
            {
                "vi" => AppLang.vi,
                "ru" => AppLang.ru,
                "ko" => AppLang.ko,
                "zh" => AppLang.zh,
                _ => AppLang.en,
            };
        }

        /// <summary>
        /// Shortcut for GetForLang using the shared current language. Each call reads CurrentLang
        /// at that moment, so text fetched before a change stays in the old language until the
        /// caller fetches it again.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            return GetForLang(key, _currentLang, args);
        }

        /// <summary>
        /// Looks up a key for an explicit language, so a caller can show text in a language other
        /// than the current one. The result is never null: either the translated text or the key
        /// itself.
        /// </summary>
        public static string GetForLang(string key, AppLang lang, params object[] args)
        {
            // The table compares keys without regard to case, so "action_install" and
            // "ACTION_INSTALL" find the same entry.
            if (Translations.TryGetValue(key, out var val))
            {
                // The named tuple slots follow the declared order En, Vi, Ru, Ko, Zh. Any AppLang
                // value without its own arm reads the English slot.
                string text = lang switch
                {
                    AppLang.vi => val.Vi,
                    AppLang.ru => val.Ru,
                    AppLang.ko => val.Ko,
                    AppLang.zh => val.Zh,
                    _ => val.En,
                };
                // Formatting happens only when at least one value is passed. Without values the
                // text comes back raw, so Get("ACTION_INSTALLING") returns "Installing {0}%" with
                // the placeholder intact. With values, Get("ACTION_INSTALLING", 42) in English
                // gives "Installing 42%". An explicitly passed null array also skips formatting.
                // string.Format throws FormatException when the text names a placeholder index
                // beyond the values given, for example INSTALL_ERR_MSG with only one value. Extra
                // values that the text does not use are ignored.
                return args != null && args.Length > 0 ? string.Format(text, args) : text;
            }
            // An unknown key is returned as-is, with no formatting even if values were passed. The
            // raw key then shows up on screen, which makes a missing entry easy to notice.
            return key;
        }

        /// <summary>
        /// Maps each key to its text in five languages, in the slot order En, Vi, Ru, Ko, Zh that
        /// GetForLang reads. The table is built once, when the class is first used, and is only
        /// read afterwards. Each message that takes values marks them {0}, {1} and so on in every
        /// language, and callers must pass at least as many values as the highest index plus one. A
        /// duplicate key in this initializer does not fail to compile; the indexer assignment
        /// simply keeps the later entry. Literal braces in a message that is formatted would have
        /// to be doubled, as string.Format requires.
        /// </summary>
        private static readonly Dictionary<string, (string En, string Vi, string Ru, string Ko, string Zh)> Translations = new(StringComparer.OrdinalIgnoreCase)
        {
            // Header & General
            ["APP_TITLE"] = ("KalandraHub", "KalandraHub", "KalandraHub", "KalandraHub", "KalandraHub"),
            ["SEARCH_PLACEHOLDER"] = ("🔍 Search applications...", "🔍 Tìm kiếm phần mềm...", "🔍 Поиск приложений...", "🔍 프로그램 검색...", "🔍 搜索软件..."),
            ["FILTER_POE1_TOOLTIP"] = ("Filter POE 1 applications", "Lọc các phần mềm hỗ trợ POE 1", "Фильтр программ для POE 1", "POE 1 지원 프로그램 필터", "筛选支持 POE 1 的软件"),
            ["FILTER_POE2_TOOLTIP"] = ("Filter POE 2 applications", "Lọc các phần mềm hỗ trợ POE 2", "Фильтр программ для POE 2", "POE 2 지원 프로그램 필터", "筛选支持 POE 2 的软件"),
            ["BTN_CLOSE_TOOLTIP"] = ("Hide Hub", "Ẩn Hub", "Скрыть Hub", "Hub 숨기기", "隐藏 Hub"),
            ["HIDE_PIC_TOOLTIP"] = ("Disable image preview on hover and center on screen", "Tắt khung trình chiếu ảnh khi rê chuột và căn giữa phần mềm", "Отключить предпросмотр изображений при наведении и центрировать окно", "마우스 오버 이미지 미리보기 끄기 및 화면 중앙 정렬", "关闭悬停图片预览并在屏幕居中"),
            ["FOOTER_WEBSITE_TOOLTIP"] = ("Visit official website apphub.example", "Truy cập trang web chính thức apphub.example", "Перейти на официальный сайт apphub.example", "공식 웹사이트 apphub.example 방문", "访问官方网站 apphub.example"),
            ["FOOTER_DISCORD_TOOLTIP"] = ("Join community Discord server", "Tham gia máy chủ Discord cộng đồng", "Присоединиться к серверу Discord сообщества", "커뮤니티 Discord 서버 참여", "加入社区 Discord 服务器"),


            // Card Tooltips
            ["CARD_ICON_TOOLTIP"] = ("Click icon to launch or show application", "Nhấp vào Icon để khởi chạy hoặc hiển thị phần mềm", "Нажмите на значок для запуска или показа приложения", "아이콘을 클릭하여 프로그램을 실행하거나 표시합니다", "点击图标启动或显示软件"),
            ["INSTALL_TOOLTIP"] = ("Download and install application", "Tải và cài đặt phần mềm", "Скачать и установить приложение", "프로그램 다운로드 및 설치", "下载并安装软件"),
            ["BADGE_TYPE_TOOLTIP"] = ("Software license type", "Loại bản quyền phần mềm", "Тип лицензии программы", "소프트웨어 라이선스 유형", "软件授权类型"),

            // Statuses
            ["STATUS_NOT_INSTALLED"] = ("○ NOT INSTALLED", "○ CHƯA CÀI ĐẶT", "○ НЕ УСТАНОВЛЕНО", "○ 미설치", "○ 未安装"),
            ["STATUS_READY"] = ("○ READY", "○ ĐÃ SẴN SÀNG", "○ ГОТОВО", "○ 준비됨", "○ 就绪"),
            ["STATUS_RUNNING"] = ("● RUNNING", "● ĐANG CHẠY", "● ЗАПУЩЕНО", "● 실행 중", "● 运行中"),
            ["STATUS_COMING_SOON"] = ("⏳ COMING SOON", "⏳ SẮP RA MẮT", "⏳ СКОРО", "⏳ 출시 예정", "⏳ 敬请期待"),

            // Actions
            ["ACTION_INSTALL"] = ("Install", "Cài đặt", "Установить", "설치", "安装"),
            ["ACTION_LICENSE"] = ("License", "License", "Лицензия", "라이선스", "授权激活"),
            ["ACTION_CHECKING_LICENSE"] = ("Checking...", "Đang kiểm tra...", "Проверка...", "확인 중...", "检查中..."),
            ["LICENSE_TOOLTIP"] = ("Activate license to download application", "Kích hoạt bản quyền để tải phần mềm", "Активируйте лицензию для загрузки приложения", "프로그램을 다운로드하려면 라이선스를 활성화하세요", "激活授权以下载软件"),
            ["HINT_DISCORD_TRIAL"] = ("Contact Discord\nfor trial Key", "Liên hệ nhận Key dùng thử\ntrong Discord", "Запросите пробный ключ\nв Discord", "Discord에서 체험 키를\n문의하세요", "在 Discord 联系\n获取测试卡密"),
            ["DISCORD_TRIAL_TOOLTIP"] = ("Click to open Discord server and get free trial Key", "Nhấp để mở máy chủ Discord nhận Key dùng thử miễn phí", "Нажмите, чтобы открыть сервер Discord и получить бесплатный пробный ключ", "클릭하여 Discord 서버를 열고 무료 체험 키를 받으세요", "点击打开 Discord 服务器获取免费测试卡密"),
            ["ACTION_RUNNING"] = ("RUNNING...", "ĐANG CHẠY...", "ЗАПУЩЕНО...", "실행 중...", "运行中..."),
            ["ACTION_RUN"] = ("RUN", "MỞ", "ЗАПУСК", "실행", "打开"),
            ["ACTION_COMING_SOON"] = ("Coming Soon", "Sắp ra mắt", "Скоро", "출시 예정", "敬请期待"),
            ["ACTION_INSTALLING"] = ("Installing {0}%", "Đang cài {0}%", "Установка {0}%", "설치 중 {0}%", "正在安装 {0}%"),

            // Context Menu
            ["MENU_RUN"] = ("▶ Launch Application", "▶ Mở phần mềm", "▶ Запустить приложение", "▶ 프로그램 실행", "▶ 启动软件"),
            ["MENU_FOCUS"] = ("▲ Bring to Front", "▲ Đưa lên trên cùng", "▲ На передний план", "▲ 맨 앞으로 가져오기", "▲ 置于顶层"),
            ["MENU_OPEN_FOLDER"] = ("📁 Open Install Folder", "📁 Mở thư mục cài đặt", "📁 Открыть папку установки", "📁 설치 폴더 열기", "📁 打开安装目录"),
            ["MENU_STOP"] = ("⏹ Stop Process", "⏹ Dừng tiến trình", "⏹ Остановить процесс", "⏹ 프로세스 중지", "⏹ 结束进程"),
            ["MENU_DELETE"] = ("🗑 Uninstall / Delete App", "🗑 Gỡ cài đặt / Xóa phần mềm", "🗑 Удалить приложение", "🗑 프로그램 제거 / 삭제", "🗑 卸载 / 删除软件"),

            // Delete Dialogs
            ["CONFIRM_DELETE_TITLE"] = ("Confirm Uninstall", "Xác nhận gỡ bỏ", "Подтверждение удаления", "제거 확인", "确认卸载"),
            ["CONFIRM_DELETE_MSG"] = ("Are you sure you want to uninstall and delete all data of '{0}' from your disk?", "Bạn có chắc chắn muốn gỡ bỏ và xóa toàn bộ dữ liệu phần mềm '{0}' khỏi ổ đĩa không?", "Вы уверены, что хотите удалить '{0}' и все его данные с диска?", "'{0}' 프로그램과 모든 데이터를 디스크에서 삭제하시겠습니까?", "您确定要卸载并从磁盘中删除 '{0}' 的所有数据吗？"),
            ["DELETE_OK"] = ("Delete", "Xóa", "Удалить", "삭제", "删除"),
            ["DELETE_CANCEL"] = ("Cancel", "Hủy", "Отмена", "취소", "取消"),
            ["DELETE_ERR_TITLE"] = ("Deletion Error", "Lỗi xóa phần mềm", "Ошибка удаления", "삭제 오류", "删除错误"),
            ["DELETE_ERR_MSG"] = ("Failed to delete folder for '{0}'. Please check Admin rights or close any application locking the files.", "Không thể xóa thư mục phần mềm '{0}'. Vui lòng kiểm tra quyền Admin hoặc tắt ứng dụng đang khóa file.", "Не удалось удалить папку '{0}'. Проверьте права администратора или закройте программы, использующие файлы.", "'{0}' 폴더를 삭제하지 못했습니다. 관리자 권한을 확인하거나 파일을 사용 중인 프로그램을 종료하세요.", "无法删除软件目录 '{0}'。请检查管理员权限或关闭正在占用文件的程序。"),

            // Downloads & Installation
            ["INSTALL_CONNECTING"] = ("Connecting...", "Đang kết nối...", "Подключение...", "연결 중...", "正在连接..."),
            ["INSTALL_DOWNLOADING"] = ("Downloading {0}%...", "Tải {0}%...", "Загрузка {0}%...", "다운로드 {0}%...", "下载中 {0}%..."),
            ["INSTALL_EXTRACTING"] = ("Extracting...", "Đang giải nén...", "Распаковка...", "압축 해제 중...", "正在解压..."),
            ["INSTALL_ERR_TITLE"] = ("Download Error", "Lỗi tải về", "Ошибка загрузки", "다운로드 오류", "下载失败"),
            ["INSTALL_ERR_MSG"] = ("Failed to install application '{0}':\n{1}", "Lỗi cài đặt phần mềm '{0}':\n{1}", "Не удалось установить приложение '{0}':\n{1}", "'{0}' 프로그램 설치 실패:\n{1}", "安装软件 '{0}' 失败:\n{1}"),

            // Empty Search
            ["EMPTY_STATE_TITLE"] = ("No matching application found", "Không tìm thấy phần mềm phù hợp", "Подходящие приложения не найдены", "일치하는 프로그램이 없습니다", "未找到匹配的软件"),
            ["EMPTY_STATE_SUBTITLE"] = ("Please check your search keyword", "Vui lòng kiểm tra lại từ khóa tìm kiếm", "Пожалуйста, проверьте поисковый запрос", "검색어를 다시 확인해 주세요", "请检查搜索关键词"),

            // Update Checker
            ["UPDATE_MSG"] = ("A new version of KalandraHub is available ({0})!\n\nChangelog:\n{1}\n\nDo you want to update now?", "Đã có phiên bản KalandraHub mới ({0})!\n\nNội dung cập nhật:\n{1}\n\nBạn có muốn cập nhật ngay không?", "Доступна новая версия KalandraHub ({0})!\n\nСписок изменений:\n{1}\n\nОбновить сейчас?", "새로운 KalandraHub 버전({0})을 사용할 수 있습니다!\n\n변경 내역:\n{1}\n\n지금 업데이트하시겠습니까?", "检测到 KalandraHub 新版本 ({0})！\n\n更新说明:\n{1}\n\n是否立即更新？"),
            ["UPDATE_TITLE"] = ("KalandraHub Update", "Cập nhật KalandraHub", "Обновление KalandraHub", "KalandraHub 업데이트", "KalandraHub 更新"),
            ["UPDATE_OK_BTN"] = ("Update", "Cập nhật", "Обновить", "업데이트", "更新"),
            ["UPDATE_NO_URL"] = ("Download URL for KalandraHub update not found!", "Không tìm thấy đường dẫn tải bản cập nhật KalandraHub!", "Ссылка для загрузки обновления KalandraHub не найдена!", "KalandraHub 업데이트 다운로드 URL을 찾을 수 없습니다!", "未找到 KalandraHub 更新下载链接！"),
            ["UPDATE_LAUNCH_ERROR"] = ("Failed to launch Hub updater: ", "Lỗi khởi chạy bộ cập nhật Hub: ", "Ошибка запуска программы обновления Hub: ", "Hub 업데이터 실행 실패: ", "启动 Hub 更新程序失败: "),
            ["UPDATE_NO_UPDATER"] = ("Update.exe was not found for auto-update!\nIt may have been deleted or blocked by Antivirus.\nPlease check your Antivirus or re-download the full KalandraHub package.", "Không tìm thấy tệp Update.exe để tự động cập nhật!\nCó thể tệp đã bị Windows Defender hoặc Antivirus chặn nhầm.\nVui lòng kiểm tra lại Antivirus hoặc tải lại gói KalandraHub đầy đủ.", "Файл Update.exe не найден для автообновления!\nВозможно, он был удалён или заблокирован антивирусом.\nПроверьте антивирус или скачайте полный пакет KalandraHub заново.", "자동 업데이트를 위한 Update.exe 파일을 찾을 수 없습니다!\nWindows Defender 또는 백신 프로그램에 의해 차단되었을 수 있습니다.\n백신을 확인하거나 전체 KalandraHub 패키지를 다시 다운로드하세요.", "未找到 Update.exe 自动更新程序！\n可能被 Windows Defender 或杀毒软件拦截。\n请检查杀毒软件设置或重新下载完整的 KalandraHub 安装包。"),

            // Image Previewer
            ["PREVIEW_FULLSCREEN_TOOLTIP"] = ("View Fullscreen", "Phóng to xem chi tiết", "На весь экран", "전체 화면으로 보기", "全屏查看"),
            ["PREVIEW_PREV_TOOLTIP"] = ("Previous Image (Left Arrow)", "Ảnh trước (Mũi tên Trái)", "Предыдущее изображение (Стрелка влево)", "이전 이미지 (왼쪽 화살표)", "上一张 (左箭头)"),
            ["PREVIEW_NEXT_TOOLTIP"] = ("Next Image (Right Arrow)", "Ảnh tiếp theo (Mũi tên Phải)", "Следующее изображение (Стрелка вправо)", "다음 이미지 (오른쪽 화살표)", "下一张 (右箭头)"),
            ["PREVIEW_CLOSE_FULLSCREEN"] = ("Close (ESC)", "Đóng (ESC)", "Закрыть (ESC)", "닫기 (ESC)", "关闭 (ESC)"),
            ["PREVIEW_STATUS_PAUSED"] = ("⏸ Auto-advance paused on hover (Click ‹ › to navigate)", "⏸ Không tự chuyển slide khi rê chuột (Bấm ‹ › để chuyển ảnh/video)", "⏸ Автопереключение на паузе (Нажмите ‹ › для навигации)", "⏸ 마우스 오버 시 자동 전환 일시정지 (‹ › 클릭하여 이동)", "⏸ 鼠标悬停已停止自动轮播 (点击 ‹ › 切换)"),
            ["PREVIEW_STATUS_AUTOPLAY"] = ("▶ Auto-play: 1s/static image, full video", "▶ Tự động chuyển: 1s/ảnh tĩnh, phát hết video", "▶ Автопоказ: 1с/фото, видео полностью", "▶ 자동 재생: 이미지 1초, 동영상 전체", "▶ 自动轮播: 静态图 1秒，视频播放完毕"),
            
            // Security Warnings
            ["WARN_UNSAFE_DIR_TITLE"] = ("Recommendation", "Khuyến nghị", "Рекомендация", "권장 사항", "建议"),
            ["WARN_UNSAFE_DIR_MSG"] = ("Recommendation: Move the application folder to C:\\KalandraHub or D:\\KalandraHub so all Tools can run stably without errors.", "Khuyến nghị: Chuyển thư mục phần mềm sang vị trí C:\\KalandraHub hoặc D:\\KalandraHub để các Tool có thể chạy ổn định không bị lỗi.", "Рекомендация: Переместите папку программы в C:\\KalandraHub или D:\\KalandraHub, чтобы все инструменты работали стабильно и без ошибок.", "권장 사항: 모든 도구가 오류 없이 안정적으로 실행되도록 프로그램 폴더를 C:\\KalandraHub 또는 D:\\KalandraHub 위치로 이동해 주세요.", "建议：请将软件文件夹移动至 C:\\KalandraHub 或 D:\\KalandraHub，以确保所有工具稳定运行且不出现错误。"),

            // Custom Dialog Window
            ["DIALOG_DEFAULT_TITLE"] = ("Notification", "Thông báo", "Уведомление", "알림", "通知"),
            ["DIALOG_CONFIRM_TITLE"] = ("Confirm", "Xác nhận", "Подтверждение", "확인", "确认"),
            ["DIALOG_OK"] = ("OK", "Đồng ý", "ОК", "확인", "确定"),
            ["DIALOG_CANCEL"] = ("Cancel", "Hủy", "Отмена", "취소", "取消"),
            ["DIALOG_CLOSE"] = ("Close", "Đóng", "Закрыть", "닫기", "关闭"),

            // Error & System Messages
            ["ERR_TITLE"] = ("Error", "Lỗi", "Ошибка", "오류", "错误"),
            ["ERR_EXE_NOT_FOUND"] = ("Executable file not found at:\n{0}", "Không tìm thấy tập tin thực thi tại:\n{0}", "Исполняемый файл не найден по пути:\n{0}", "실행 파일을 찾을 수 없습니다:\n{0}", "未在以下路径找到可执行文件:\n{0}"),
            ["ERR_LAUNCH_APP"] = ("Failed to launch application: {0}", "Lỗi khởi chạy phần mềm: {0}", "Ошибка запуска приложения: {0}", "애플리케이션 실행 오류: {0}", "启动软件失败: {0}"),
            ["ERR_STOP_APP"] = ("Failed to stop application: {0}", "Lỗi khi dừng phần mềm: {0}", "Ошибка остановки приложения: {0}", "애플리케이션 종료 오류: {0}", "停止软件失败: {0}"),
            ["CONFIRM_DELETE_FOLDER_MSG"] = ("Are you sure you want to delete '{0}'?\n\nThe entire folder at:\n{1}\nwill be permanently deleted from disk.", "Bạn có chắc chắn muốn xóa phần mềm '{0}' không?\n\nToàn bộ thư mục tại:\n{1}\nsẽ bị xóa hoàn toàn khỏi ổ đĩa.", "Вы уверены, что хотите удалить '{0}'?\n\nВся папка по пути:\n{1}\nбудет полностью удалена с диска.", "'{0}' 프로그램을 삭제하시겠습니까?\n\n다음 폴더의 모든 데이터가 영구적으로 삭제됩니다:\n{1}", "您确定要删除 '{0}' 吗？\n\n以下目录将被永久删除:\n{1}"),

            // Server & Download Errors
            ["ERR_CONNECT_SERVERS"] = ("Unable to connect to both Main and Backup servers.", "Không thể kết nối tới cả 2 máy chủ Main và Spare.", "Не удалось подключиться к основному и резервному серверам.", "기본 및 백업 서버 모두에 연결할 수 없습니다.", "无法连接到主服务器和备用服务器。"),
            ["ERR_APP_COMING_SOON"] = ("This application is currently under development (Coming Soon).", "Phần mềm này đang trong quá trình phát triển (Coming Soon).", "Это приложение находится в разработке (Скоро).", "이 애플리케이션은 현재 개발 중입니다 (출시 예정).", "该软件正在开发中（敬请期待）。"),
            ["ERR_LICENSE_REQUIRED"] = ("Please activate your license before downloading this application.", "Vui lòng kích hoạt bản quyền trước khi tải phần mềm.", "Пожалуйста, активируйте лицензию перед загрузкой приложения.", "애플리케이션을 다운로드하기 전에 라이선스를 활성화하세요.", "请先激活授权后再下载此软件。"),
            ["ERR_NO_DOWNLOAD_LINK"] = ("Download link not found for this application.", "Không tìm thấy link tải về cho phần mềm này.", "Ссылка для загрузки этого приложения не найдена.", "이 애플리케이션의 다운로드 링크를 찾을 수 없습니다.", "未找到该软件的下载链接。"),
            ["ERR_ALL_LINKS_FAILED"] = ("All download mirrors failed.", "Toàn bộ 3 đường dẫn tải về đều thất bại.", "Все зеркала загрузки не ответили.", "모든 다운로드 링크에 실패했습니다.", "所有下载镜像均失败。"),
        };
    }
}
