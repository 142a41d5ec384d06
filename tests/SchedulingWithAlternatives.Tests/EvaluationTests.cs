/*
 * Tests that RCPSP instance evaluation writes Properties.txt as one header row, one row per
 * instance and a closing "Average:" row, and that the Controller writes this file only when
 * EvaluateInstances is set. For generated instances, each row must match the row produced by
 * evaluating that instance alone. Two hand-written instances check the alternative handling: one
 * with two branches gives known process-plan sizes, and one with an empty branch fails to load.
 */
using System;
using System.IO;
using System.Linq;
using SchedulingWithAlternatives.ProblemHandlers;
using Xunit;

namespace SchedulingWithAlternatives.Tests
{
    /// <summary>
    /// Tests of the evaluation of RCPSP instances into Properties.txt.
    /// </summary>
    public class EvaluationTests
    {
        #region Tests

        /// <summary>
        /// The Controller generates and evaluates every instance in one run; each instance is then
        /// evaluated again on its own, so every row of the shared file can be checked against a
        /// single-instance result.
        /// </summary>
        [Fact]
        public void ControllerEvaluatesInstancesInFileOrder()
        {
            string settingsFilePath = TestSettings.Write("EvaluateInstances=True");
            string folder = Path.GetDirectoryName(settingsFilePath) + "/";
            GeneratorSettingsRcpsp settings = new GeneratorSettingsRcpsp(settingsFilePath);
            settings.LoadSettings();

            new Controller(settingsFilePath).GenerateInstances();

            // Blank lines are dropped first, so a trailing empty line does not change the row
            // count.
            string[] rows = File.ReadAllLines(folder + "Properties.txt").Where(line => line.Length > 0).ToArray();
            Assert.StartsWith("Instance\tTotal OS", rows[0]);
            Assert.StartsWith("Average:\t", rows.Last());
            // The expected count is one header row, one row per instance and the Average row: 10
            // instances give 12 rows.
            Assert.Equal(settings.NumberOfInstances + 2, rows.Length);
            for (int n = 1; n <= settings.NumberOfInstances; n++)
            {
                string single = Path.Combine(folder, "single" + n) + "/";
                Directory.CreateDirectory(single);
                // The instance is copied under the name rcpsp_1.txt, so the single-instance run
                // finds it as its first and only instance.
                File.Copy(folder + "rcpsp_" + n + ".txt", single + "rcpsp_1.txt");
                new OptimizationProblemEvaluator().EvaluateInstances(single, settings);

                string expected = File.ReadAllLines(single + "Properties.txt")[1];
                // The single-instance row starts with the instance number 1; swapping that one
                // character for n rebuilds the expected shared row, so for n = 3 the row "1\t…"
                // becomes "3\t…".
                Assert.Equal(n + expected.Substring(1), rows[n]);
            }
        }

        /// <summary>
        /// With EvaluateInstances=False the instance files must still be written, but no
        /// Properties.txt may appear.
        /// </summary>
        [Fact]
        public void ControllerSkipsEvaluationWhenNotAsked()
        {
            string settingsFilePath = TestSettings.Write("EvaluateInstances=False");

            new Controller(settingsFilePath).GenerateInstances();

            string folder = Path.GetDirectoryName(settingsFilePath);
            Assert.NotEmpty(Directory.GetFiles(folder, "rcpsp_*.txt"));
            Assert.False(File.Exists(Path.Combine(folder, "Properties.txt")));
        }

        [Fact]
        public void AlternativeBranchingGivesItsProcessPlans()
        {
            string settingsFilePath = TestSettings.Write();
            string folder = Path.GetDirectoryName(settingsFilePath) + "/";
            GeneratorSettingsRcpsp settings = new GeneratorSettingsRcpsp(settingsFilePath);
            settings.LoadSettings();
            // Activity 0 opens an alternative of branch {1} and branch {2, 3}, activity 4 closes it.
            File.WriteAllLines(folder + "rcpsp_1.txt", new[]
            {
                "1", "2", "",
                "5",
                "0 1 0 1 2 0 100 100 1 ",
                "1 1 0 1 3 0 100 100 1 ",
                "2 1 0 1 2 0 100 100 1 ",
                "3 1 0 2 2 0 100 100 1 ",
                "4 1 0 1 1 0 100 100 1 ",
                "",
                "1", "0 5",
                "0 0 0 0 1 2 1 0 2 0 0",
                "1 1 0 0 0 1 4 0 0",
                "2 2 0 0 0 1 3 0 0",
                "3 3 0 0 0 1 4 0 0",
                "4 4 0 1 0 0 0",
                "",
                "1", "0 0 0 " + settings.MaxValue + " 0", ""
            });

            // A copy whose name is not rcpsp_<n>.txt is not evaluated.
            File.Copy(folder + "rcpsp_1.txt", folder + "rcpsp_1_copy.txt");

            // The evaluator is kept in a variable because the process-plan minimum and maximum are
            // read from it after the run.
            OptimizationProblemEvaluator evaluator = new OptimizationProblemEvaluator();
            evaluator.EvaluateInstances(folder, settings);

            // Empty cells are removed after splitting on tabs, so the indices below count only
            // non-empty cells.
            string[] row = File.ReadAllLines(folder + "Properties.txt")[1].Split('\t').Where(cell => cell.Length > 0).ToArray();
            // The two plan sizes asserted below are 5 and 6, and 5.50 is their mean. Seven loaded
            // activities (five listed plus two more) minus the unchosen branch give these sizes:
            // minus {2, 3} leaves 5 and minus {1} leaves 6.
            Assert.Equal(new[] { "1", "2", "5.50", "94.00" }, new[] { row[3], row[4], row[5], row[9] });
            Assert.Equal(5, evaluator.MinNumberOfActivitiesInProcessPlan);
            Assert.Equal(6, evaluator.MaxNumberOfActivitiesInProcessPlan);
        }

        [Fact]
        public void AlternativeWithAnEmptyBranchIsNotNested()
        {
            string settingsFilePath = TestSettings.Write();
            string instancePath = Path.Combine(Path.GetDirectoryName(settingsFilePath), "rcpsp_1.txt");
            GeneratorSettingsRcpsp settings = new GeneratorSettingsRcpsp(settingsFilePath);
            settings.LoadSettings();
            // Activity 0 opens an alternative of branch {1} and an empty branch, activity 2 closes it.
            File.WriteAllLines(instancePath, new[]
            {
                "1", "2", "",
                "3",
                "0 1 0 1 2 0 100 100 1 ",
                "1 1 0 1 3 0 100 100 1 ",
                "2 1 0 1 1 0 100 100 1 ",
                "",
                "1", "0 3",
                "0 0 0 0 1 2 1 0 2 0 0",
                "1 1 0 0 0 1 2 0 0",
                "2 2 0 1 0 0 0",
                "",
                "1", "0 0 0 " + settings.MaxValue + " 0", ""
            });

            // Loading alone is enough to raise the error; no evaluation is run.
            ApplicationException exception = Assert.Throws<ApplicationException>(() => new OptimizationProblemHandler().LoadInstance(instancePath, settings));
            Assert.Equal("Instance is not nested!", exception.Message);
        }

        #endregion
    }
}
