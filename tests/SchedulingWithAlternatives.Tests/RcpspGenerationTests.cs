using System;
using System.IO;
using System.Linq;
using SchedulingWithAlternatives.ProblemHandlers;
using Xunit;

namespace SchedulingWithAlternatives.Tests
{
    /// <summary>
    /// Tests of RCPSP instance generation and of the settings checks it rests on.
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
                processingTimes = processingTimes.Concat(problem.Activities
                    .Where(activity => activity.Resource.Id < problem.Resources.Length - 1)
                    .Select(activity => activity.ProcessingTime)).ToArray();
            }

            Assert.Equal(settings.NumberOfInstances * settings.NumberOfActivities, processingTimes.Length);
            Assert.All(processingTimes, time => Assert.InRange(time, settings.ProcessingTimeMin, settings.ProcessingTimeMax));
            Assert.Contains(processingTimes, time => time > settings.NumberOfResourcesMax);
        }

        [Theory]
        [InlineData("NumberOfActivities", "Key 'NumberOfActivities' not present in the settings file!")]
        [InlineData("ProcessingTimeMin=11", "Minimal processing time is higher than maximal processing time!")]
        [InlineData("CapacityMin=6", "Minimal capacity is higher than maximal capacity!")]
        public void InvalidSettingsGiveTheirMessage(string change, string message)
        {
            GeneratorSettingsRcpsp settings = new GeneratorSettingsRcpsp(TestSettings.Write(change));

            ApplicationException exception = Assert.Throws<ApplicationException>(() => settings.LoadSettings());
            Assert.Equal(message, exception.Message);
        }

        #endregion
    }
}
