/*
 * Translates strings through the resources embedded with this class, in a culture set by
 * SetCultureInfoFromOnCreate. That culture is the given language if it names a known culture, and
 * the UI culture otherwise. GetTranslation returns null or empty text unchanged and returns the
 * text itself when no resource has it as a key.
 */
using System.Globalization;
using System.Resources;

namespace Multilingual
{
    public static class TranslateExtension
    {
        private static readonly ResourceManager Resources = new ResourceManager(typeof(TranslateExtension));
        private static CultureInfo Culture;

        public static void SetCultureInfoFromOnCreate(CultureInfo uiCulture, string language)
        {
            Culture = uiCulture;
            try
            {
                if (!string.IsNullOrEmpty(language))
                    Culture = new CultureInfo(language);
            }
            catch (CultureNotFoundException)
            {
            }
        }

        public static string GetTranslation(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return Resources.GetString(text, Culture) ?? text;
        }
    }
}
