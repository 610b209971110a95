/*
 * Describes an export format from a wildcard pattern. The pattern is kept as given, and a single
 * leading "*" is removed to get the dotted extension, which also serves as the display name. A
 * pattern without "*" is used unchanged for both.
 */
using System;

namespace DipsProject.ViewModels.BaecherDFNWizard
{
    public sealed class ExportGeometryFormatOption
    {
        public ExportGeometryFormatOption(string extensionPattern)
        {
            ExtensionPattern = extensionPattern;
            ExtensionWithDot = extensionPattern.StartsWith("*", StringComparison.Ordinal)
                        ? extensionPattern.Substring(1)
                        : extensionPattern;
            DisplayName = ExtensionWithDot;
        }

        // ".dfn", ".ftxb", etc (with dot)
        public string DisplayName
        {
            get;
        }

        // "*.dfn", "*.ftxb"
        public string ExtensionPattern
        {
            get;
        }

        // ".dfn", ".ftxb", etc (with dot)
        public string ExtensionWithDot
        {
            get;
        }
    }
}
