/*
 * Defines a fixed set of named column delimiters, each pairing a display name with the separator
 * string, plus a small holder for the name of a file to import; List yields the four shared
 * delimiter instances in a fixed order.
 */
using System.Collections.Generic;

namespace DipsProject.ImportCSV
{
    public class FileToImport : IImportFile
    {
        public string fileName { get; set; }
    }
    public class Delimiter : IDelimiter
    {
        /// <summary>
        /// The constructor is protected, so outside code gets delimiters only from the static
        /// fields below or from a subclass.
        /// </summary>
        protected Delimiter(string name, string character)
        {
            Name = name;
            Character = character;
        }

        public string Name { get; }

        public string Character { get; }

        public static Delimiter Comma = new Delimiter("Comma", ",");
        public static Delimiter Space = new Delimiter("Space", " ");
        public static Delimiter Tab = new Delimiter("Tab", "\t");
        public static Delimiter Semicolon = new Delimiter("Semicolon", ";");

        /// <summary>
        /// The order yielded here is Comma, Space, Tab, Semicolon.
        /// </summary>
        public static IEnumerable<Delimiter> List()
        {
            yield return Comma;
            yield return Space;
            yield return Tab;
            yield return Semicolon;
        }
    }
}
