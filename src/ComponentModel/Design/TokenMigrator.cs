using System.Text.RegularExpressions;

namespace Obnevio.BatchProcessor.ComponentModel.Design
{
    /// <summary>
    /// Brings text written with the old token syntax, %Name%, to the current one, %(Name).
    /// </summary>
    internal static class TokenMigrator
    {
        private static readonly Regex OldToken = new Regex(@"%([A-Za-z_][A-Za-z0-9_.]*)%");

        /// <summary>
        /// Rewrites every old token; current tokens and other text are kept. Null stays null.
        /// </summary>
        public static string MigrateString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return OldToken.Replace(text, "%($1)");
        }
    }
}
