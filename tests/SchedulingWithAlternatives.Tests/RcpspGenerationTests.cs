/*
 * Tests that generated RCPSP instances load back with the configured number of activities and that
 * their processing times fall within the configured bounds. It also checks that RandomGenerator
 * draws cover both ends of an inclusive range about equally often.
 */
using System.IO;
using System.Linq;
using SchedulingWithAlternatives.ProblemHandlers;
using Xunit;

namespace SchedulingWithAlternatives.Tests
{
    /// <summary>
    /// Tests of RCPSP instance generation.
    /// </summary>
    public class RcpspGenerationTests
    {
        #region Tests

        [Fact]
        public void ControllerWritesRcpspInstancesThatLoadBack()
        {
            string settingsFilePath = TestSettings.Write();
            string folder = Path.GetDirectoryName(settingsFilePath);
            GeneratorSettingsRcpsp settings = new GeneratorSettingsRcpsp(settingsFilePath);
            settings.LoadSettings();

            new Controller(settingsFilePath).GenerateInstances();

            string[] files = Directory.GetFiles(folder, "rcpsp_*.txt");
            Assert.Equal(settings.NumberOfInstances, files.Length);
            int[] processingTimes = new int[0];
            foreach (string file in files)
            {
                OptimizationProblemHandler handler = new OptimizationProblemHandler();
                handler.LoadInstance(file, settings);

                var problem = handler.OptimizationProblem;
                Assert.Equal(settings.NumberOfActivities + 2, problem.Activities.Length);
                // Only activities whose resource is not the last one are collected. The count
                // check below then needs exactly NumberOfActivities of them per instance.
                processingTimes = processingTimes.Concat(problem.Activities
                    .Where(activity => activity.Resource.Id < problem.Resources.Length - 1)
                    .Select(activity => activity.ProcessingTime)).ToArray();
            }

            Assert.Equal(settings.NumberOfInstances * settings.NumberOfActivities, processingTimes.Length);
            Assert.All(processingTimes, time => Assert.InRange(time, settings.ProcessingTimeMin, settings.ProcessingTimeMax));
            // At least one time must exceed NumberOfResourcesMax, so times capped by the resource
            // count instead of the processing-time range would fail.
            Assert.Contains(processingTimes, time => time > settings.NumberOfResourcesMax);
        }

        [Fact]
        public void RandomDrawsTakeEveryValueEquallyOften()
        {
            // A fixed seed of 1 keeps the draws repeatable between runs.
            RandomGenerator randomGenerator = new RandomGenerator(1);
            int[] draws = randomGenerator.GetRandomArray(1, 2, 10000)
                .Concat(Enumerable.Range(0, 10000).Select(i => randomGenerator.GetRandom(1, 2))).ToArray();

            Assert.All(draws, draw => Assert.InRange(draw, 1, 2));
            // Both methods draw from 1 to 2 inclusive, 20000 draws in all, so an even split is
            // 10000 ones, allowed to vary by 500.
            Assert.InRange(draws.Count(draw => draw == 1), 9500, 10500);
        }

        #endregion
    }
}
