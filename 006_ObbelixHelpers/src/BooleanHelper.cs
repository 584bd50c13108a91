/*
 * Formats a bool as the Russian word for yes or no.
 */
namespace Obbelix.Helpers
{
    public static class BooleanHelper
    {
        public static string ToLocalizedString(this bool value)
        {
            return value ? "Да" : "Нет";
        }
    }
}
