using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DipsProject
{
    public static class NameGenerationHelper
    {
        /// <summary>
        /// Generates the next unique default name based on a given prefix and existing set names.
        /// </summary>
        public static string GetNextUniqueDefaultName(string prefix, IEnumerable<string> existingNames)
        {
            return $"{prefix} {GetNextUniqueDefaultIDNumber(prefix, existingNames)}";
        }

        /// <summary>
        /// Returns the next unique default ID number based on a given prefix and existing set names.
        /// </summary>
        public static int GetNextUniqueDefaultIDNumber(string prefix, IEnumerable<string> existingNames)
        {
            // Only names that are exactly the prefix, a single space, then digits are counted. For
            // example, with "Set 1" and "Set 3" the next number is 4, and with no matches it is 1.
            // Gaps are not reused.
            var regex = new Regex(@"^" + Regex.Escape(prefix) + @" (\d+)$");
            int nextIndex = existingNames
                .Select(name => regex.Match(name))
                .Where(m => m.Success)
                .Select(m => int.Parse(m.Groups[1].Value))
                .DefaultIfEmpty(0)
                .Max() + 1;

            return nextIndex;
        }

        /// <summary>
        /// Generates a unique name having due regard to the existing ones & a potential desired name.
        /// </summary>
        /// <param name="desiredName">incoming name</param>
        /// <param name="existingNames">existing names that force uniqueness</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static string GenerateUniqueImportName(string desiredName, IEnumerable<string> existingNames)
        {
            if (existingNames == null)
                throw new ArgumentNullException(nameof(existingNames));

            if (string.IsNullOrWhiteSpace(desiredName))
                desiredName = "Unnamed";

            // Names are compared case-insensitively, so "Joint" collides with "joint".
            var existingNamesSet = new HashSet<string>(existingNames, StringComparer.OrdinalIgnoreCase);

            if (!existingNamesSet.Contains(desiredName))
                return desiredName;

            int suffix = 1;
            string candidate;
            do
            {
                // For example, with "A" and "A (1)" already taken, this returns "A (2)".
                candidate = $"{desiredName} ({suffix++})";
            }
            while (existingNamesSet.Contains(candidate));

            return candidate;
        }

        /// <summary>
        /// Checks if a name is already taken (case-insensitive).
        /// </summary>
        /// <param name="name">potential name for checking</param>
        /// <param name="existingNames">existing names for comparison</param>
        public static bool IsNameTaken(string name, IEnumerable<string> existingNames)
        {
            if (existingNames == null)
                throw new ArgumentNullException(nameof(existingNames));

            // A blank name is never reported as taken.
            if (string.IsNullOrWhiteSpace(name))
                return false;

            return existingNames.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
