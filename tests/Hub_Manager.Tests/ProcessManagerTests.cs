/*
 * Covers how the process manager picks an app's executable in an install folder and how a chosen
 * language survives into a new service instance.
 */
using System;
using System.IO;
using Hub_Manager.Core;
using Hub_Manager.Services;
using Xunit;

namespace Hub_Manager.Tests
{
    public class ProcessManagerTests
    {
        [Fact]
        public void ResolvesExeThenFallbackElseNull()
        {
            var app = AppCatalog.GetDefaultApps()[0];
            string dir = Directory.CreateTempSubdirectory().FullName;

            // An empty folder gives null; FallbackExe alone resolves; once Exe also exists it
            // takes precedence.
            Assert.Null(ProcessManagerService.ResolveMainExePathStatic(dir, app));
            File.WriteAllText(Path.Combine(dir, app.FallbackExe), "");
            Assert.Equal(Path.Combine(dir, app.FallbackExe), ProcessManagerService.ResolveMainExePathStatic(dir, app));
            File.WriteAllText(Path.Combine(dir, app.Exe), "");
            Assert.Equal(Path.Combine(dir, app.Exe), ProcessManagerService.ResolveMainExePathStatic(dir, app));
        }

        [Fact]
        public void StoredLanguageIsReadBackAtTheNextStart()
        {
            try
            {
                new ProcessManagerService().SetSelectedLanguage("ko");
                Assert.Equal(AppLang.ko, I18n.CurrentLang);
                // Resetting the static language first proves the next assertion comes from the
                // stored value, not leftover state.
                I18n.CurrentLang = AppLang.en;

                new ProcessManagerService().LoadSelectedLanguage();

                Assert.Equal(AppLang.ko, I18n.CurrentLang);
            }
            finally
            {
                // Cleanup removes the stored file and restores English so other tests see the
                // default.
                File.Delete(Path.Combine(AppContext.BaseDirectory, "language.txt"));
                I18n.CurrentLang = AppLang.en;
            }
        }
    }
}
