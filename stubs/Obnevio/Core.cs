// Stand-in for the vendor's base library types in namespace Obnevio: the DisplayName attribute that
// also fits enum fields, the token parser and the XML disk-store marker attribute.
using System;
using System.Collections.Generic;

namespace Obnevio
{
    /// <summary>
    /// The System.ComponentModel attribute, allowed on any target (enum fields included).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
    {
        public DisplayNameAttribute(string displayName)
            : base(displayName)
        {
        }
    }

    /// <summary>
    /// Marks a type stored in the XML disk store, with the version of its format.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class XmlDiskStoreObjectAttribute : Attribute
    {
        public XmlDiskStoreObjectAttribute(int version)
        {
        }
    }

    /// <summary>
    /// Finds tokens such as "%(Username)" in a text.
    /// </summary>
    public static class TokenParser
    {
        public const string TokenStart = "%(";
        public const string TokenEnd = ")";

        public static bool HasTokens(string text)
        {
            return RetrieveTokens(text).Count > 0;
        }

        /// <summary>
        /// Returns the names of the tokens in the text, in order; an unterminated "%(" is plain text.
        /// </summary>
        public static List<string> RetrieveTokens(string text)
        {
            List<string> tokens = new List<string>();
            if (String.IsNullOrEmpty(text))
                return tokens;
            int start = text.IndexOf(TokenStart, StringComparison.Ordinal);
            while (start >= 0)
            {
                int nameStart = start + TokenStart.Length;
                int end = text.IndexOf(TokenEnd, nameStart, StringComparison.Ordinal);
                if (end < 0)
                    break;
                if (end > nameStart)
                    tokens.Add(text.Substring(nameStart, end - nameStart));
                start = text.IndexOf(TokenStart, end + TokenEnd.Length, StringComparison.Ordinal);
            }
            return tokens;
        }
    }
}
