using Hub_Manager.Services;
using Xunit;

namespace Hub_Manager.Tests
{
    public class I18nTests
    {
        [Fact]
        public void LooksUpOtherLanguagesAndKeepsUnknownKeys()
        {
            Assert.Equal("Установить", I18n.GetForLang("action_install", AppLang.ru));
            Assert.Equal("Installing 42%", I18n.GetForLang("ACTION_INSTALLING", AppLang.en, 42));
            Assert.Equal("NO_SUCH_KEY", I18n.Get("NO_SUCH_KEY", 1));
            Assert.Equal(AppLang.en, I18n.ParseLangCode("fr"));
            Assert.Equal(AppLang.vi, I18n.ParseLangCode(" VI "));
        }

        [Fact]
        public void LanguageChangedFiresOnlyOnARealChange()
        {
            int raised = 0;
            void Count() => raised++;
            I18n.LanguageChanged += Count;
            try
            {
                I18n.CurrentLang = AppLang.zh;
                I18n.CurrentLang = AppLang.zh;
                Assert.Equal(1, raised);
                Assert.Equal("zh", I18n.CurrentLangCode);
            }
            finally
            {
                I18n.LanguageChanged -= Count;
                I18n.CurrentLang = AppLang.en;
            }
        }
    }
}
