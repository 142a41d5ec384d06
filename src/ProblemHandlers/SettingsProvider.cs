/*
 * Loads a key=value text file into a dictionary once, at construction, and then answers typed
 * lookups from it. Each getter first checks that the key exists and throws ApplicationException if
 * it does not. Integers and booleans are converted on every call. Doubles are always parsed with
 * "." as the decimal separator, whatever the current culture. The path getter also adds a trailing
 * slash when needed and creates the directory on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SchedulingWithAlternatives.ProblemHandlers
{
    /// <summary>
    /// This class reads key=value lines from a settings file and gets the values from it
    /// </summary>
    public class SettingsProvider
    {
        #region Protected fields

        protected Dictionary<string, string> keyValueDictionary;

        /// <summary>
        /// Forces "." as the decimal separator, so "0.5" reads as 0.5 even under cultures that
        /// write decimals with a comma.
        /// </summary>
        protected NumberFormatInfo numberFormatInfoProvider;

        #endregion

        #region Constructors

        public SettingsProvider(string filePath)
        {
            numberFormatInfoProvider = new NumberFormatInfo();
            numberFormatInfoProvider.NumberDecimalSeparator = ".";

            this.keyValueDictionary = new Dictionary<string, string>();

            using (StreamReader settingsFile = new StreamReader(filePath))
            {
                string line;

                while ((line = settingsFile.ReadLine()) != null)
                {
                    // A line with no '=' (for example a blank line) splits into one part and is
                    // skipped. A value that contains its own '=' gives more than two parts and
                    // stops loading. A repeated key makes Dictionary.Add throw. Keys and values
                    // are not trimmed, so "a = 1" is stored under the key "a ".
                    string[] keyValue = Regex.Split(line, "=");

                    if (keyValue.Length < 2)
                        continue;
                    else if (keyValue.Length > 2)
                        throw new InvalidDataException("Invalid settings definition!");
                    else
                        keyValueDictionary.Add(keyValue[0], keyValue[1]);
                }
            }
        }

        #endregion

        #region Public methods

        public int GetIntValueFromAppSettings(string key)
        {
            if (!keyValueDictionary.ContainsKey(key))
                throw new ApplicationException("Key '" + key + "' not present in the settings file!");

            return Convert.ToInt32(this.keyValueDictionary[key]);
        }

        public int[] GetIntArrayFromAppSettings(string key)
        {
            if (!keyValueDictionary.ContainsKey(key))
                throw new ApplicationException("Key '" + key + "' not present in the settings file!");

            List<int> initialSchedulerIds = new List<int>();
            // Picks out every optionally signed run of digits, whatever separates them. For
            // example, "[1, -2;3]" gives {1, -2, 3} and "1.5" gives {1, 5}. A value with no digits
            // gives an empty array.
            MatchCollection matchCollection = Regex.Matches(this.keyValueDictionary[key], @"-?\d+");

            for (int i = 0; i < matchCollection.Count; i++)
            {
                initialSchedulerIds.Add(Convert.ToInt32(matchCollection[i].Value));
            }

            return initialSchedulerIds.ToArray();
        }

        public double GetDoubleValueFromAppSettings(string key)
        {
            if (!keyValueDictionary.ContainsKey(key))
                throw new ApplicationException("Key '" + key + "' not present in the settings file!");

            return Convert.ToDouble(this.keyValueDictionary[key], this.numberFormatInfoProvider);
        }

        public bool GetBoolValueFromAppSettings(string key)
        {
            if (!keyValueDictionary.ContainsKey(key))
                throw new ApplicationException("Key '" + key + "' not present in the settings file!");

            return Convert.ToBoolean(this.keyValueDictionary[key]);
        }

        public string GetStringValueFromAppSettings(string key)
        {
            if (!keyValueDictionary.ContainsKey(key))
                throw new ApplicationException("Key '" + key + "' not present in the settings file!");

            return this.keyValueDictionary[key];
        }

        public string GetPathValueFromAppSettings(string key)
        {
            if (!keyValueDictionary.ContainsKey(key))
                throw new ApplicationException("Key '" + key + "' not present in the settings file!");

            string path = this.keyValueDictionary[key];

            if (path.Length == 0)
                throw new ApplicationException("Key '" + key + "' has no value in the settings file!");

            // Ensure the directory ending is appropriate
            char lastSymbol = path[path.Length - 1];

            // Adds "/" only when the path ends in neither '/' nor '\\', so "out" becomes "out/"
            // while "out\\" is left as it is.
            if (!lastSymbol.Equals('/'))
            {
                if (!path[path.Length - 1].Equals('\\'))
                    path += "/";
            }

            // If the directory does not exist, create it
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                    // Any failure to create the directory is reported with the stored value as it
                    // was written in the file, and the original exception is not attached.
                    throw new ApplicationException("Output directory cannot be created!\r\n" +
                        this.keyValueDictionary[key]);
                }
            }

            return path;
        }

        #endregion
    }
}
