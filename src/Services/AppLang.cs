/*
 * Enumerates five interface language codes, one member per language.
 */

namespace Hub_Manager.Services
{
    public enum AppLang { en, vi, ru, ko, zh }
}
