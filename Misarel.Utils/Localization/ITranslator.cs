/*
 * Contract for turning any value into text for a culture that may be omitted.
 */
using System.Globalization;

namespace Misarel.Utils.Localization
{
    public interface ITranslator
    {
        string Translate(object value, CultureInfo culture = null);
    }
}
