/*
 * String helpers for splitting received text into lines and reading a first character safely.
 */
using System;
using System.Collections.Generic;

namespace Jalrobex.Gemini
{
    internal static class StringExtensions
    {
        internal static IEnumerable<string> ToCollectionOfLines( this string buffer, string[] lineTerminators )
        {
            var lines = buffer.Split( lineTerminators, StringSplitOptions.RemoveEmptyEntries );
            // Returns null rather than an empty collection when the text is empty or holds only
            // terminators.
            if( lines.Length == 0 )
                return null;
            return lines;
        }

        internal static char FirstCharacterOrSpace( this string source )
        {
            // Null or empty input yields a space.
            if( string.IsNullOrEmpty( source ) )
                return ' ';
            return source[ 0 ];
        }
    }
}
