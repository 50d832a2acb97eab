// Stand-in for the directory: subtree searches with LDAP filters (&, |, !, =, =*, \XX escapes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

namespace System.DirectoryServices
{
    public class DirectorySearcher : IDisposable
    {
        private readonly StringCollection m_PropertiesToLoad = new StringCollection();

        public DirectorySearcher(DirectoryEntry searchRoot)
        {
            SearchRoot = searchRoot;
            Filter = "(objectClass=*)";
        }

        internal DirectoryEntry SearchRoot { get; private set; }
        public string Filter { get; set; }
        /// <summary>
        /// PageSize is stored but never read, and FindAll returns every match at once, whereas
        /// System.DirectoryServices uses it to request paged results.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Names added here are never read in this stub, whereas System.DirectoryServices loads
        /// only those properties into each result.
        /// </summary>
        public StringCollection PropertiesToLoad
        {
            get { return m_PropertiesToLoad; }
        }

        public SearchResultCollection FindAll()
        {
            Func<Dictionary<string, List<object>>, bool> matches = LdapFilter.Parse(Filter);
            string prefix = Store.PrefixOfPath(SearchRoot.Path);
            return Store.Use(d =>
            {
                SearchRoot.Lookup(d);
                List<SearchResult> results = Store.Below(d, SearchRoot.Dn, true)
                    .Where(e => matches(Store.ReadProperties(e)))
                    .Select(e => new SearchResult(new DirectoryEntry(prefix + (string)e.Attribute("dn"), SearchRoot.Username, SearchRoot.Password)))
                    .ToList();
                return new SearchResultCollection(results);
            }, false);
        }

        public SearchResult FindOne()
        {
            SearchResultCollection results = FindAll();
            return results.Count == 0 ? null : results[0];
        }

        public void Dispose()
        {
        }
    }

    public class SearchResult
    {
        private readonly DirectoryEntry m_Entry;

        internal SearchResult(DirectoryEntry entry)
        {
            m_Entry = entry;
        }

        public DirectoryEntry GetDirectoryEntry()
        {
            return new DirectoryEntry(m_Entry.Path, m_Entry.Username, m_Entry.Password);
        }
    }

    public class SearchResultCollection : IEnumerable, IDisposable
    {
        private readonly List<SearchResult> m_Results;

        internal SearchResultCollection(List<SearchResult> results)
        {
            m_Results = results;
        }

        public int Count
        {
            get { return m_Results.Count; }
        }

        public SearchResult this[int index]
        {
            get { return m_Results[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_Results.GetEnumerator();
        }

        /// <summary>
        /// Disposing does nothing here, whereas System.DirectoryServices releases the search's
        /// unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>An LDAP filter as a test of an entry's properties; values compare without case.</summary>
    internal static class LdapFilter
    {
        public static Func<Dictionary<string, List<object>>, bool> Parse(string filter)
        {
            string text = (filter ?? string.Empty).Trim();
            if (!text.StartsWith("("))
            {
                text = "(" + text + ")";
            }
            int position = 0;
            Func<Dictionary<string, List<object>>, bool> result = ParseItem(text, ref position);
            if (position != text.Length)
            {
                throw new ArgumentException("The search filter is invalid: " + filter);
            }
            return result;
        }

        private static Func<Dictionary<string, List<object>>, bool> ParseItem(string text, ref int position)
        {
            if (position >= text.Length || text[position] != '(')
            {
                throw new ArgumentException("The search filter is invalid: " + text);
            }
            position++;
            Func<Dictionary<string, List<object>>, bool> result;
            char op = text[position];
            if (op == '&' || op == '|' || op == '!')
            {
                position++;
                List<Func<Dictionary<string, List<object>>, bool>> parts = new List<Func<Dictionary<string, List<object>>, bool>>();
                while (position < text.Length && text[position] == '(')
                {
                    parts.Add(ParseItem(text, ref position));
                }
                if (op == '&') result = p => parts.All(f => f(p));
                else if (op == '|') result = p => parts.Any(f => f(p));
                else result = p => !parts[0](p);
            }
            else
            {
                int end = text.IndexOf(')', position);
                string item = text.Substring(position, end - position);
                position = end;
                int equals = item.IndexOf('=');
                string attribute = item.Substring(0, equals);
                string value = Unescape(item.Substring(equals + 1));
                if (value == "*")
                {
                    result = p => p.ContainsKey(attribute) && p[attribute].Count > 0;
                }
                else
                {
                    // A value containing * is compared literally here, so (cn=ab*) matches only
                    // that exact text, unlike LDAP, where * is a substring wildcard. The >=, <=
                    // and ~= operators are not recognised either.
                    result = p => p.ContainsKey(attribute) && p[attribute].Any(v => string.Equals(Convert.ToString(v), value, StringComparison.OrdinalIgnoreCase));
                }
            }
            if (position >= text.Length || text[position] != ')')
            {
                throw new ArgumentException("The search filter is invalid: " + text);
            }
            position++;
            return result;
        }

        private static string Unescape(string value)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 2 < value.Length)
                {
                    result.Append((char)int.Parse(value.Substring(i + 1, 2), NumberStyles.HexNumber));
                    i += 2;
                }
                else
                {
                    result.Append(value[i]);
                }
            }
            return result.ToString();
        }
    }
}
