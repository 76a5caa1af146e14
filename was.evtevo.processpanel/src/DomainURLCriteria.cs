/*
 * Builds a table from lower-cased domains to comma-separated URL substrings and answers lookups
 * against it. Each public method first calls _loadDictionary, which fills the table from
 * SQLOperations when it can connect, or otherwise from a "domain_criteria" file next to the
 * assembly. Loading is skipped while the table holds entries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Reflection;

namespace was.evtevo.processpanel
{
    public class DomainURLCriteria
    {
        /// <summary>
        /// Static, so all instances share it, but each constructor swaps in a new empty dictionary
        /// and drops whatever was loaded.
        /// </summary>
        private static IDictionary<string, string> _domainDictionary;

        public DomainURLCriteria()
        {
            _domainDictionary = new Dictionary<string, string>();
        }

        public string[] GetDomains()
        {
            if (!_loadDictionary()) return null;

            int length = _domainDictionary.Count;
            string[] result = new string[length];
            var enumerator = _domainDictionary.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Filling from the end puts the keys in reverse enumeration order.
                result[--length] = enumerator.Current.Key;
            }

            return result;
        }

        public string[] GetURLMustContainString(string domain)
        {
            if (!_loadDictionary()) return null;

            string temp = domain;
            string[] t = domain.Split('.');
            if (t.Length >= 2) temp = t[t.Length - 2] + "." + t[t.Length - 1];
            string result = "";
            if (!_domainDictionary.TryGetValue(temp.ToLower(), out result)) return null;

            return result.Split(',');
        }

        private bool _loadDictionary()
        {
            if (_domainDictionary.Count > 0) return true;

            if (SQLOperations.Connect())
            {
                List<string> items = SQLOperations.GetDomainFilters();
                // A null list fails the load. An empty list still returns true with nothing
                // loaded, so the next call tries again.
                if (items == null) return false;
                foreach (var element in items)
                {
                    addToDictionaryFromString(element);
                }
            }
            else
            {
                string dictionaryFileName = Assembly.GetExecutingAssembly().Location;
                dictionaryFileName = Path.Combine(Path.GetDirectoryName(dictionaryFileName), "domain_criteria");
                if (!File.Exists(dictionaryFileName)) return false;
                FileStream fileStream = new FileStream(dictionaryFileName, FileMode.Open);
                StreamReader tr = new StreamReader(fileStream);
                string element;
                try
                {
                    while ((element = tr.ReadLine()) != null)
                    {
                        // Reading stops at the first malformed line, but entries already added
                        // stay.
                        if(!addToDictionaryFromString(element)) break;
                    }
                }
                finally
                {
                    fileStream.Close();
                }
            }
            return true;
        }

        private bool addToDictionaryFromString(string line)
        {
            // "example.com:login,account" gives key "example.com" and value "login,account"; a
            // line with zero or several colons is rejected.
            string[] t = line.Split(':');
            if (t.Length != 2) return false;
            // A domain listed again replaces its earlier strings.
            _domainDictionary[t[0].ToLower()] = t[1];
            return true;
        }
    }
}
