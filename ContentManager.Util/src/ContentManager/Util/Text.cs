using System;
using System.Text;
using System.Text.RegularExpressions;

namespace ContentManager.Util
{
    /// <summary>
    /// String helpers: loose comparison, letter-case transfer and Perl-style regular expressions.
    /// </summary>
    public static class Text
    {
        /// <summary>
        /// Letter case of a word, as found by <see cref="WordCaseState"/>.
        /// </summary>
        public enum CaseState
        {
            Mixed = 0,
            AllLower = 1,
            AllUpper = 2,
            FirstUpper = 3
        }

        /// <summary>
        /// Compares ignoring case; null and empty match each other.
        /// </summary>
        public static bool StringsMatch(this string a, string b)
        {
            if (String.IsNullOrEmpty(a) || String.IsNullOrEmpty(b))
            {
                return String.IsNullOrEmpty(a) && String.IsNullOrEmpty(b);
            }
            return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only letters count: "Yes" is FirstUpper, "YES" AllUpper, "yes" AllLower, and "yES" or
        /// a word without letters is Mixed.
        /// </summary>
        public static CaseState WordCaseState(string word)
        {
            if (word == null)
            {
                return CaseState.Mixed;
            }

            bool? firstUpper = null;
            bool? restUpper = null;
            bool mixed = false;
            foreach (char c in word.Trim())
            {
                if (!char.IsLetter(c))
                {
                    continue;
                }
                bool upper = char.IsUpper(c);
                if (firstUpper == null)
                {
                    firstUpper = upper;
                }
                else if (restUpper == null)
                {
                    restUpper = upper;
                }
                else if (restUpper != upper)
                {
                    mixed = true;
                    break;
                }
            }

            if (firstUpper == null || mixed)
            {
                return CaseState.Mixed;
            }
            // A single letter has no rest, and counts as all of its own case.
            if (restUpper ?? firstUpper.Value)
            {
                return firstUpper.Value ? CaseState.AllUpper : CaseState.Mixed;
            }
            return firstUpper.Value ? CaseState.FirstUpper : CaseState.AllLower;
        }

        /// <summary>
        /// Gives s the case of a word: FirstUpper turns "oh NO" into "Oh no"; Mixed leaves it as is.
        /// </summary>
        public static string ApplyCaseState(string s, CaseState caseState)
        {
            if (s == null)
            {
                return null;
            }
            switch (caseState)
            {
                case CaseState.AllLower:
                    return s.ToLower();
                case CaseState.AllUpper:
                    return s.ToUpper();
                case CaseState.FirstUpper:
                    var chars = s.ToCharArray();
                    bool seenLetter = false;
                    for (int i = 0; i < chars.Length; i++)
                    {
                        if (char.IsLetter(chars[i]))
                        {
                            chars[i] = seenLetter ? char.ToLower(chars[i]) : char.ToUpper(chars[i]);
                            seenLetter = true;
                        }
                    }
                    return new string(chars);
                default:
                    return s;
            }
        }

        /// <summary>
        /// Maps Perl modifier letters to options: i ignores case, m is multi-line, s lets '.' match
        /// new lines, x ignores pattern white space. Others (such as g) are left to the caller.
        /// </summary>
        public static RegexOptions PerlStyleRegexOptions(string modifiers)
        {
            RegexOptions options = RegexOptions.None;
            if (modifiers == null)
            {
                return options;
            }
            foreach (char c in modifiers)
            {
                switch (c)
                {
                    case 'i': options |= RegexOptions.IgnoreCase; break;
                    case 'm': options |= RegexOptions.Multiline; break;
                    case 's': options |= RegexOptions.Singleline; break;
                    case 'x': options |= RegexOptions.IgnorePatternWhitespace; break;
                }
            }
            return options;
        }

        /// <summary>
        /// Parses a substitution of the form s/pattern/replacement/modifiers, where the character
        /// after 's' is the delimiter and a backslash before it keeps it literal. Returns null when
        /// the text is not such a substitution or the pattern is invalid.
        /// </summary>
        public static Regex PerlStyleRegex(string substitution, out string replaceWith)
        {
            replaceWith = null;
            if (substitution == null || substitution.Length < 4 || substitution[0] != 's')
            {
                return null;
            }

            char delimiter = substitution[1];
            var parts = new string[3];
            var current = new StringBuilder();
            int part = 0;
            for (int i = 2; i < substitution.Length; i++)
            {
                char c = substitution[i];
                if (part < 2 && c == '\\' && i + 1 < substitution.Length && substitution[i + 1] == delimiter)
                {
                    current.Append(delimiter);
                    i++;
                }
                else if (part < 2 && c == delimiter)
                {
                    parts[part++] = current.ToString();
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            if (part < 2)
            {
                return null;
            }
            parts[2] = current.ToString();

            try
            {
                var regex = new Regex(parts[0], PerlStyleRegexOptions(parts[2]));
                replaceWith = parts[1];
                return regex;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
