/*
 * Looks up values by key in a sequence of "key=value" text lines and converts them to string, int,
 * bool or double. Every lookup scans the lines in order through GetString, which splits each line
 * at its first '=' and trims both sides. The typed getters parse the resulting string with
 * invariant-culture formatting.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Jalrobex.Gemini
{
    public static class ParseCollectionExtensions
    {
        /// <summary>
        /// Returns the value from the first line whose trimmed key equals the given key, compared
        /// case-sensitively. Malformed lines are skipped silently, and a missing key throws
        /// ArgumentException. Each call rescans the whole sequence from the start.
        /// </summary>
        public static string GetString<TCollection>(this TCollection rawData, string key)
            where TCollection : IEnumerable<string>
        {
            using (var dataEnumerator = rawData.GetEnumerator())
            {
                while (dataEnumerator.MoveNext())
                {
                    var currentRecord = dataEnumerator.Current;
                    try
                    {
                        var record = CreateKeyValuePair(currentRecord);
                        if (record.Key == key)
                        {
                            return record.Value;
                        }
                    }
                    catch
                    { }
                }
            }
            throw new System.ArgumentException(@"Unable to obtain a value for key [" + key + @"]");
        }

        public static int GetInteger<TCollection>(this TCollection rawData, string key)
            where TCollection : IEnumerable<string>
        {
            return int.Parse(GetString(rawData, key), NumberFormatInfo.InvariantInfo);
        }

        public static bool GetBoolean<TCollection>(this TCollection rawData, string key)
            where TCollection : IEnumerable<string>
        {
            // Only 0 and 1 are accepted: "1" gives true and "0" gives false. "2" throws
            // ArgumentException, and a non-numeric value throws from int.Parse first.
            var value = GetInteger(rawData, key);
            switch (value)
            {
                case 0:
                    return false;
                case 1:
                    return true;
            }
            throw new System.ArgumentException($@"Boolean record data should be either 0 or 1 ([{key}] = [{value}]");
        }

        public static double GetDouble<TCollection>(this TCollection rawData, string key)
            where TCollection : IEnumerable<string>
        {
            return double.Parse(GetString(rawData, key), NumberFormatInfo.InvariantInfo);
        }

        private static KeyValuePair<string, string> CreateKeyValuePair(string record)
        {
            // The first '=' splits the line, so a value may contain '=' but a key cannot. Example:
            // "a=b=c" gives key "a", value "b=c".
            var idx = record.IndexOf('=');
            var len = record.Length;
            // The value check runs before the '=' check. An empty line fails here (0 - (-1) - 1 =
            // 0), and so does "key=" (4 - 3 - 1 = 0). "abc" passes this check (3 - (-1) - 1 = 3)
            // and fails on idx < 0 below. A value made only of spaces passes and trims to an empty
            // string.
            if (len - idx - 1 < 1)
            {
                throw new System.ArgumentException(@"The record does not appear to contain a value.");
            }
            if (idx < 0)
            {
                throw new System.ArgumentException(@"No equals sign found, unable to parse the record.");
            }
            if (idx < 1)
            {
                throw new System.ArgumentException(@"The record does not appear to contain a key.");
            }
            var key = record.Substring(0, idx).Trim();
            var value = record.Substring(idx + 1).Trim();
            if (string.IsNullOrEmpty(key))
            {
                throw new System.ArgumentException(@"The record does not appear to contain a valid key name.");
            }
            return new KeyValuePair<string, string>(key, value);
        }
    }
}
