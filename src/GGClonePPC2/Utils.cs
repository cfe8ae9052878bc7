/*
 * Wraps WebUtility.HtmlEncode to escape characters such as < and & for HTML.
 */
using System;
using System.Net;

namespace GGClonePPC2 {
    public sealed class Utils {
        public static string HtmlEncode(string text) {
            return WebUtility.HtmlEncode(text);
        }
    }
}
