using System;
using System.Text.RegularExpressions;

namespace VisioTask
{
    /// <summary>
    /// Subject forms used to group mails into conversations. Parse drops the reply and forward
    /// prefixes ("Re:", "FW:", "Fwd:", "RE[2]:"), UnifyString gives the lower-case form that
    /// grouping compares, and CapitalizeFirst gives the form a new group is named with.
    /// </summary>
    public static class MailSubjectParser
    {
        static readonly Regex prefixRegex = new Regex(@"^\s*(re|fw|fwd)\s*(\[\d+\]|\(\d+\))?\s*:", RegexOptions.IgnoreCase);
        static readonly Regex spaceRegex = new Regex(@"\s+");

        /// <summary>
        /// Strips every leading reply/forward prefix, so "Re: FW: Plan" gives "Plan". Null gives "".
        /// </summary>
        public static string Parse(string subject)
        {
            if (subject == null)
            {
                return "";
            }

            string result = subject;
            Match match = prefixRegex.Match(result);
            while (match.Success)
            {
                result = result.Substring(match.Length);
                match = prefixRegex.Match(result);
            }
            return result.Trim();
        }

        /// <summary>
        /// The parsed subject with runs of white space made one space, lower-cased. Applying it to a
        /// raw subject or to an already parsed one gives the same text.
        /// </summary>
        public static string UnifyString(string subject)
        {
            return spaceRegex.Replace(Parse(subject), " ").ToLower();
        }

        public static string CapitalizeFirst(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return "";
            }
            return Char.ToUpper(text[0]) + text.Substring(1);
        }
    }
}
