/*
 * String helpers for messages: an appended error reference number, and formatting as an extension
 * call.
 */
using System.Globalization;

namespace WelleFen.Tools
{
    static class StringExtensions
    {
        /// <summary>
        /// Appends the error's reference number, e.g. "Text (Ref. 1006)".
        /// </summary>
        public static string AddErrorRefNo(this string text, int refNo)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} (Ref. {1})", text, refNo);
        }

        /// <summary>
        /// Uses the current culture, unlike AddErrorRefNo's invariant one.
        /// </summary>
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
