using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SchedulingWithAlternatives.Tests
{
    /// <summary>
    /// Writes the shipped Settings.txt, with some keys changed or removed, into a new temporary folder.
    /// </summary>
    static class TestSettings
    {
        #region Public methods

        /// <summary>
        /// Writes a settings file whose OutputDirectory is the new folder.
        /// </summary>
        /// <param name="changes">"Key=Value" sets a key, "Key" alone removes it.</param>
        /// <returns>Path of the written settings file.</returns>
        public static string Write(params string[] changes)
        {
            // A new GUID-named folder per call keeps the generated files of different tests apart.
            string folder = Path.Combine(Path.GetTempPath(), "swa_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);

            // The shipped Settings.txt is read from the test output folder, so it must be copied
            // there.
            List<string> lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Settings.txt")).ToList();
            // OutputDirectory is applied first, so a caller's change can still override it.
            foreach (string change in changes.Prepend("OutputDirectory=" + folder))
            {
                string key = change.Split('=')[0];
                // Matching on key + "=" keeps a key from matching a longer key that starts with
                // it.
                int index = lines.FindIndex(line => line.StartsWith(key + "="));
                // Removing a key that is absent gives index -1, and RemoveAt then throws.
                if (!change.Contains('='))
                    lines.RemoveAt(index);
                else if (index < 0)
                    lines.Add(change);
                else
                    lines[index] = change;
            }

            string settingsFilePath = Path.Combine(folder, "Settings.txt");
            File.WriteAllLines(settingsFilePath, lines);
            return settingsFilePath;
        }

        #endregion
    }
}
