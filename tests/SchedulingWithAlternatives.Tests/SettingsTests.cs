/*
 * Tests that LoadSettings rejects missing or inconsistent settings with an ApplicationException
 * carrying a fixed message. It also checks that a multi-digit order count is parsed as one number.
 */
using System;
using SchedulingWithAlternatives.ProblemHandlers;
using Xunit;

namespace SchedulingWithAlternatives.Tests
{
    /// <summary>
    /// Tests of reading and checking the generator settings.
    /// </summary>
    public class SettingsTests
    {
        #region Tests

        /// <summary>
        /// Each case changes one key of the shipped settings; a change without "=", such as
        /// "NumberOfActivities", removes that key.
        /// </summary>
        [Theory]
        [InlineData("RCPSP", "NumberOfActivities", "Key 'NumberOfActivities' not present in the settings file!")]
        [InlineData("RCPSP", "ProcessingTimeMin=11", "Minimal processing time is higher than maximal processing time!")]
        [InlineData("RCPSP", "CapacityMin=6", "Minimal capacity is higher than maximal capacity!")]
        [InlineData("IPPS", "MachineGroupType=XM", "Machine group type 'XM' is not a valid type!")]
        [InlineData("IPPS", "NumberOfOrdersPerProduct=2", "Definition of the number of orders per product is not consistent with the number of products!")]
        public void InvalidSettingsGiveTheirMessage(string problemType, string change, string message)
        {
            string settingsFilePath = TestSettings.Write(change);
            // The method group is bound to a new settings object for the chosen problem type, so
            // Assert.Throws runs LoadSettings on it.
            Action loadSettings = problemType == "IPPS"
                ? new GeneratorSettingsIpps(settingsFilePath).LoadSettings
                : new GeneratorSettingsRcpsp(settingsFilePath).LoadSettings;

            ApplicationException exception = Assert.Throws<ApplicationException>(loadSettings);
            Assert.Equal(message, exception.Message);
        }

        [Fact]
        public void TwoDigitOrderCountIsReadWhole()
        {
            GeneratorSettingsIpps settings = new GeneratorSettingsIpps(TestSettings.Write("NumberOfProducts=1", "NumberOfOrdersPerProduct=12"));

            settings.LoadSettings();

            // One product with "12" must give the single value 12, not the separate digits 1 and
            // 2.
            Assert.Equal(new[] { 12 }, settings.NumberOfOrdersPerProduct);
        }

        #endregion
    }
}
