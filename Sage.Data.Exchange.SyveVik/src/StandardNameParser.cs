/*
 * Splits a free-text personal name into prefix, first name, middle initial, last name and suffix,
 * and rebuilds a formatted full name from those parts. Parse first resets every part, strips
 * punctuation and splits on spaces and tabs. It then takes recognized prefix and suffix words off
 * the ends and assigns first, last and middle from the tokens that remain. The recognized words
 * come from the virtual ValidPrefixes and ValidSuffixes lists and are matched without regard to
 * case. The five-part constructor formats its arguments with GetFullName and feeds that string
 * back through Parse, so the stored parts are what Parse would produce.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// Parse out name parts from a full name to provide a standardized version with
    /// prefix, first, middle, last, suffix.
    /// </summary>
    public class StandardNameParser
    {
        #region fields
        /// <summary>
        /// Backing fields are written only through the private setters by ResetNameParts and Parse,
        /// so callers can read the parts but not set them directly.
        /// </summary>
        string m_prefix;
        string m_first;
        string m_middle;
        string m_last;
        string m_suffix;
        #endregion fields
        #region properties
        public string Prefix
        {
            get { return m_prefix; }
            private set { m_prefix = value; }
        }
        public string FirstName
        {
            get { return m_first; }
            private set { m_first = value; }
        }
        public string MiddleInitial
        {
            get { return m_middle; }
            // Stores only the first character, so a whole middle name becomes its initial; null or
            // empty is stored as given.
            private set
            {
                if (String.IsNullOrEmpty(value))
                {
                    m_middle = value;
                }
                else
                {
                    m_middle = value.Substring(0, 1);
                }
            }
        }
        public string LastName
        {
            get { return m_last; }
            private set { m_last = value; }
        }
        public string Suffix
        {
            get { return m_suffix; }
            private set { m_suffix = value; }
        }
        /// <summary>
        /// Override this property in a derived class to define valid prefixes for the implementor.
        /// The delivered list is in a roughly alphabetical order, with male prefixes preceding female,
        /// as defined in http://en.wikipedia.org/wiki/Honorific#English_honorific_forms_of_courtesy
        /// </summary>
        protected virtual string[] ValidPrefixes
        {
            get { return new String[] { "CAPT", "DR", "LT", "MISS", "MR", "MRS", "MS", "PHD", "PROF", "REV" }; }
        }
        /// <summary>
        /// Override this property in a derived class to define valid suffixes for the implementor.
        /// The delivered list is in a roughly alphabetical order, as defined in 
        /// http://en.wikipedia.org/wiki/Suffix_(name)#Order_of_usage
        /// </summary>
        protected virtual string[] ValidSuffixes
        {
            get { return new String[] { "JR", "SR", "I", "II", "III", "IV", "V" }; }
        }
        #endregion properties
        #region methods
        void ResetNameParts()
        {
            Prefix = String.Empty;
            FirstName = String.Empty;
            MiddleInitial = String.Empty;
            LastName = String.Empty;
            Suffix = String.Empty;
        }

        bool IsPrefix(String token)
        {
            String[] prefixes = ValidPrefixes;
            // One trailing period is dropped before the case-insensitive compare, so "Dr." and
            // "dr" both match DR.
            String tokenText = (token.EndsWith("."))
                ? token.Substring(0, token.Length - 1)
                : token;
            foreach (String prefix in prefixes)
            {
                if (String.Compare(prefix, tokenText, /*ignoreCase*/true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        bool IsSuffix(String token)
        {
            String[] suffixes = ValidSuffixes;
            String tokenText = (token.EndsWith("."))
                ? token.Substring(0, token.Length - 1)
                : token;
            foreach (String suffix in suffixes)
            {
                if (String.Compare(suffix, tokenText, /*ignoreCase*/true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps the tokens in order, skipping null or empty ones and any token equal to a
        /// delimiter; Parse then shrinks the returned list from both ends.
        /// </summary>
        protected List<String> RemoveEmptyTokens(String[] tokens, String[] delimiters)
        {
            List<String> names = new List<String>();
            List<String> delims = new List<String>();
            delims.AddRange(delimiters);
            foreach (String tok in tokens)
            {
                if (!String.IsNullOrEmpty(tok) && ! delims.Contains(tok))
                {
                    names.Add(tok);
                }
            }
            return names;
        }

        /// <summary>
        /// Deletes every occurrence of each punctuation string, one string at a time, without
        /// putting a space in its place.
        /// </summary>
        protected string RemovePunctuation(String source, String[] punctuation)
        {
            StringBuilder results = new StringBuilder(source);
            foreach (String punct in punctuation)
            {
                results.Replace(punct, "");
            }
            return results.ToString();
        }

        public void Parse(String fullname)
        {
            // Punctuation is removed before splitting, so "Smith,Jr." with no space becomes the
            // single token SmithJr, and "O'Brien" becomes OBrien.
            String[] punctuation = new String[] { ".", ",", "'", "‘", "’", "\"", "_" };
            String[] whites = new String[] { " ", "\t" };
            ResetNameParts();
            String[] tokens  = RemovePunctuation(fullname, punctuation).Split(whites, StringSplitOptions.None);
            // Splitting with None leaves empty entries for repeated whitespace, e.g. "John  Smith"
            // yields John, empty, Smith; the empty entry is dropped here.
            List<String> names = RemoveEmptyTokens(tokens, whites);
            int tokenCount = names.Count;
            if (tokenCount == 0)
            {
                return;
            }
            // A lone token is always the first name, even a word like Mr that would otherwise be
            // read as a prefix.
            if (tokenCount == 1)
            {
                FirstName = names[0];
                return;
            }
            if (IsPrefix(names[0]))
            {
                Prefix = names[0];
                names.RemoveAt(0);
            }
            // A prefix word at the end is discarded rather than stored, so "John Smith Mr" yields
            // first John and last Smith with no prefix.
            if (names.Count > 0 && IsPrefix(names[names.Count - 1]))
            {
                names.RemoveAt(names.Count - 1);
            }
            // A suffix word right after any prefix is taken before the first name, so "Jr John
            // Smith" gives suffix Jr, first John, last Smith.
            if (names.Count > 0 && IsSuffix(names[0]))
            {
                Suffix = names[0];
                names.RemoveAt(0);
            }
            if (names.Count > 0)
            {
                FirstName = names[0];
                names.RemoveAt(0);
            }
            // A trailing suffix replaces one found at the front. Trace "Dr. John Q. Public, Jr.":
            // the tokens Dr, John, Q, Public, Jr give prefix Dr, first John, suffix Jr, last
            // Public, middle Q.
            if (names.Count > 0 && IsSuffix(names[names.Count - 1]))
            {
                Suffix = names[names.Count - 1];
                names.RemoveAt(names.Count - 1);
            }
            // When the suffix took the last token, LastName stays empty, so "John III" gives only
            // first John and suffix III.
            if (names.Count > 0)
            {
                LastName = names[names.Count - 1];
                names.RemoveAt(names.Count - 1);
            }
            if (names.Count > 0)
            {
                // Only the first remaining token is used, so "John Paul Jones Smith" keeps middle
                // P and drops Jones.
                MiddleInitial = names[0].Substring(0, 1);
            }
        }

        public String GetFullName()
        {
            return GetFullName(Prefix, FirstName, MiddleInitial, LastName, Suffix);
        }

        /// <summary>
        /// Formats as "Prefix. First M. Last, Suffix", e.g. Dr, John, Q, Public, Jr gives "Dr. John
        /// Q. Public, Jr". An empty prefix, middle or suffix is left out along with its
        /// punctuation, but the space after the first name is always written.
        /// </summary>
        private String GetFullName(String prefix, String firstName, 
            String middleInitial, String lastName, String suffix)
        {
            String prefixText = String.Empty;
            String suffixText = String.Empty;
            String midText = String.Empty;
            if (!String.IsNullOrEmpty(prefix))
            {
                prefixText = prefix + ". ";
            }
            if (!String.IsNullOrEmpty(suffix))
            {
                suffixText = ", " + suffix;
            }
            if (!String.IsNullOrEmpty(middleInitial))
            {
                midText = middleInitial + ". ";
            }
            return prefixText + firstName + " " + midText + lastName + suffixText;
        }

        #endregion methods

        #region constructors
        /// <summary>
        /// Empty constructor.
        /// </summary>
        public StandardNameParser()
        {
            this.ResetNameParts();
        }
        /// <summary>
        /// Constructor prepopulates the name parts, using the Parse method to ensure
        /// consistent states.
        /// </summary>
        /// <param name="prefix">Prefix to a given name (Mr, Ms, ...).</param>
        /// <param name="firstName">Given first name.</param>
        /// <param name="middleInitial">Middle initial to a name.</param>
        /// <param name="lastName">The last known name.</param>
        /// <param name="suffix">The suffix to a name (JR, SR, ...).</param>
        public StandardNameParser(String prefix, String firstName, String middleInitial, 
            String lastName, String suffix)
        {
            this.ResetNameParts();
            // Round-tripping through Parse normalizes the arguments: Sir, John, A, Smith builds
            // "Sir. John A. Smith". Sir is not in ValidPrefixes, so this parses as first Sir,
            // middle J, last Smith.
            Parse(this.GetFullName(prefix, firstName, middleInitial, lastName, suffix));
        }
        #endregion constructors
    }
}
