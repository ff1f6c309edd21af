/*
 * Checks whether a string is usable as a file name, or, in platform-independent mode, as a
 * Windows-style path.
 */
using System.Text.RegularExpressions;

namespace TalvaVio
{
    public static class FileNameCheck
    {

        public static bool IsValidFileName(this string expression, bool platformIndependent)
        {
            // Rejects reserved device names with or without an extension (for example "CON.txt"),
            // names starting with a dot, control characters and \ ? * : " ; | /.
            string pattern = @"^(?!^(PRN|AUX|CLOCK\$|NUL|CON|COM\d|LPT\d|\..*)(\..+)?$)[^\x00-\x1f\\?*:\"";|/]+$";

            if (platformIndependent)
            {
                // Allows an optional "C:\" or "\" prefix and backslash-separated segments; "." and
                // ".." are allowed as segments, and any other segment or the final name may not
                // start or end with a dot or space.
                pattern = @"^(([a-zA-Z]:|\\)\\)?(((\.)|(\.\.)|([^\\/:\*\?""\|<>\. ](([^\\/:\*\?""\|<>\. ])|([^\\/:\*\?""\|<>]*[^\\/:\*\?""\|<>\. ]))?))\\)*[^\\/:\*\?""\|<>\. ](([^\\/:\*\?""\|<>\. ])|([^\\/:\*\?""\|<>]*[^\\/:\*\?""\|<>\. ]))?$";
            }

            return Regex.IsMatch(expression, pattern, RegexOptions.CultureInvariant);
        }
    }
}
