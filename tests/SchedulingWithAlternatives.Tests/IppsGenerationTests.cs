/*
 * Tests that IPPS generation writes the configured number of ipps_*.txt files and that each one
 * loads with the expected number of activities. The test has to change the process-wide current
 * folder, because the Controller is given the relative path "Settings.txt". Its collection
 * therefore turns off parallel runs. The expected activity count is rebuilt straight from the file
 * text, independently of the loader.
 */
using System;
using System.IO;
using System.Linq;
using SchedulingWithAlternatives.ProblemHandlers;
using Xunit;

namespace SchedulingWithAlternatives.Tests
{
    /// <summary>
    /// The tests that change the current folder, which generateTests reads Settings.txt from.
    /// </summary>
    [CollectionDefinition("CurrentFolder", DisableParallelization = true)]
    public class CurrentFolderCollection
    {
    }

    /// <summary>
    /// Tests of IPPS instance generation.
    /// </summary>
    [Collection("CurrentFolder")]
    public class IppsGenerationTests
    {
        #region Tests

        [Fact]
        public void ControllerWritesIppsInstancesThatLoad()
        {
            string settingsFilePath = TestSettings.Write("ProblemType=IPPS");
            string folder = Path.GetDirectoryName(settingsFilePath);
            GeneratorSettingsIpps settings = new GeneratorSettingsIpps(settingsFilePath);
            settings.LoadSettings();

            string currentFolder = Directory.GetCurrentDirectory();
            // The relative settings path resolves against the current folder, so that folder is
            // switched to the one holding the settings.
            Directory.SetCurrentDirectory(folder);
            try
            {
                new Controller("Settings.txt").GenerateInstances();
            }
            finally
            {
                // The folder is restored in finally, so that a failing generation does not leave
                // later tests running in the temporary folder.
                Directory.SetCurrentDirectory(currentFolder);
            }

            string[] files = Directory.GetFiles(folder, "ipps_*.txt");
            Assert.Equal(settings.NumberOfInstances, files.Length);
            foreach (string file in files)
            {
                OptimizationProblemHandler handler = new OptimizationProblemHandler();
                handler.LoadInstance(file, settings);

                // The loaded problem holds two activities more than the orders themselves
                // contribute.
                Assert.Equal(2 + CountOrdersActivities(file), handler.OptimizationProblem.Activities.Length);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Counts the activities of all orders in an instance file: a node of an activity with several modes
        /// stands for its modes and two dummy activities.
        /// </summary>
        private static int CountOrdersActivities(string file)
        {
            string[] lines = File.ReadAllLines(file);
            // Sections are separated by blank lines. After the first blank line comes the activity
            // count, then one row per activity whose second field is its number of modes.
            int line = Array.IndexOf(lines, string.Empty) + 1;
            int[] modes = lines.Skip(line + 1).Take(int.Parse(lines[line])).Select(activity => int.Parse(activity.Split(' ')[1])).ToArray();

            line = Array.IndexOf(lines, string.Empty, line) + 1;
            // The next section starts with the product count. Each product has a header row whose
            // second field is its node count, followed by one row per node whose second field is
            // an activity index.
            int[] productActivities = new int[int.Parse(lines[line++])];
            for (int product = 0; product < productActivities.Length; product++)
            {
                int numberOfNodes = int.Parse(lines[line++].Split(' ')[1]);
                // A node whose activity has one mode counts as 1 activity, and one with 3 modes
                // counts as 3 + 2 = 5.
                productActivities[product] = lines.Skip(line).Take(numberOfNodes)
                    .Select(node => modes[int.Parse(node.Split(' ')[1])])
                    .Sum(numberOfModes => numberOfModes > 1 ? numberOfModes + 2 : 1);
                line += numberOfNodes;
            }

            line = Array.IndexOf(lines, string.Empty, line) + 1;
            // The order section holds a count, then one row per order whose second field is a
            // product index; each order adds that product's activity total.
            return lines.Skip(line + 1).Take(int.Parse(lines[line])).Sum(order => productActivities[int.Parse(order.Split(' ')[1])]);
        }

        #endregion
    }
}
