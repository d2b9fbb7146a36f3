/*
 * Builds the fixed catalog of two downloadable helper tools for the game, each held in one AppItem
 * with an id, display and media-folder names, descriptions in five languages, an install directory
 * relative to the launcher, executable and process names, a type tag, supported game versions and
 * download sources. GetDefaultApps creates a new list and new items on every call, so a caller
 * that changes what it gets back does not affect later calls.
 */
using System.Collections.Generic;
using Hub_Manager.Models;

namespace Hub_Manager.Core;

/// <summary>
/// Static and without fields, so it keeps no state between calls.
/// </summary>
public static class AppCatalog
{
    /// <summary>
    /// Returns the entries in a fixed order, the graphics tuner first and the price tool second,
    /// and reads nothing from disk or network.
    /// </summary>
    public static List<AppItem> GetDefaultApps()
    {
        // Each entry lists three download sources, a primary host followed by two release mirrors,
        // and sets FallbackDownloadUrl to the same address as its first source; ProcessNames leave
        // out the .exe extension and add alternative spellings, three for the tuner and two for
        // the price tool.
        return new List<AppItem>
        {
            new AppItem
            {
                // Id is a short lowercase key that differs between the two entries, while Name and
                // MediaFolder repeat the same text; Exe and ExeName are identical in both entries,
                // and only the tuner has a FallbackExe different from Exe.
                Id = "poe2_tune",
                Name = "POE Tune Graphic",
                MediaFolder = "POE Tune Graphic",
                Description = "Tối ưu hóa đồ họa, tắt hiệu ứng và tăng FPS tối đa cho POE 1 & POE 2",
                DescriptionEn = "Optimize graphics, disable effects, and maximize FPS for POE 1 & POE 2",
                DescriptionZh = "图形深度优化，屏蔽无用特效，极大提升游戏帧率，支持 POE 1 与 POE 2",
                DescriptionRu = "Оптимизация графики, отключение лишних эффектов и максимальный FPS для POE 1 и POE 2",
                DescriptionKo = "그래픽 최적화, 이펙트 비활성화 및 POE 1 & POE 2 최대 FPS 향상",
                RelDir = "Apps/POE Tune Graphic",
                Exe = "POE tune Graphic.exe",
                ExeName = "POE tune Graphic.exe",
                FallbackExe = "POE2_tune_Graphic.exe",
                ProcessNames = new List<string> { "POE tune Graphic", "POE2 tune Graphic", "absrun" },
                Type = "Free",
                GameSupport = "POE 1 & 2",
                DownloadUrls = new List<string>
                {
                    "https://files.downloads.example/Tool_Download/POE.Tune.Graphic.zip",
                    "https://github.com/example-owner/Tool-Updates/releases/download/Tool_Download/POE.Tune.Graphic.zip",
                    "https://github.com/example-mirror/Tool-Updates/releases/download/Tool_Download/POE.Tune.Graphic.zip"
                },
                FallbackDownloadUrl = "https://files.downloads.example/Tool_Download/POE.Tune.Graphic.zip"
            },
            new AppItem
            {
                Id = "price_market",
                Name = "Price Market",
                MediaFolder = "Price Market",
                Description = "Cập nhật giá Currency, tra cứu giá vật phẩm nhanh (Awakened Trade) và định giá Stash",
                DescriptionEn = "Live Currency price updates, fast item price checking (Awakened Trade style), and Stash valuation",
                DescriptionZh = "实时通货汇率，一键快捷查价（类似 Awakened Trade），仓库总价值快速评估",
                DescriptionRu = "Актуальные курсы валюты, быстрая проверка цен предметов (как Awakened Trade) и оценка стоимости тайника",
                DescriptionKo = "실시간 커런시 시세 업데이트, 빠른 아이템 시세 검색(Awakened Trade 방식) 및 보관함 가치 평가",
                RelDir = "Apps/Price Market",
                Exe = "Price_Market.exe",
                ExeName = "Price_Market.exe",
                FallbackExe = "Price_Market.exe",
                ProcessNames = new List<string> { "Price_Market", "Price Market" },
                Type = "Free",
                GameSupport = "POE 1 & 2",
                DownloadUrls = new List<string>
                {
                    "https://files.downloads.example/Tool_Download/Price.Market.zip",
                    "https://github.com/example-owner/Tool-Updates/releases/download/Tool_Download/Price.Market.zip",
                    "https://github.com/example-mirror/Tool-Updates/releases/download/Tool_Download/Price.Market.zip"
                },
                FallbackDownloadUrl = "https://files.downloads.example/Tool_Download/Price.Market.zip"
            }
        };
    }
}
