using System;

namespace SchedulingWithAlternatives.ProblemHandlers
{
    /// <summary>
    /// A class for loading settings of the PSPLIB instance generator.
    /// </summary>
    class GeneratorSettings : ISettings
    {
        #region Attributes

        /// <summary>
        /// Path to the settings file.
        /// </summary>
        protected string filePath;
        #endregion

        #region Constructors

        /// <summary>
        ///  Instantiates a new instance of the SchedulingWithAlternatives.ProblemHandlers.GeneratorSettings class
        /// </summary>
        /// <param name="settingsFilePath">Path to the settings file.</param>
        public GeneratorSettings(string settingsFilePath)
        {
            this.filePath = settingsFilePath;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Are time-lags used.
        /// </summary>
        public bool UseGeneralTimeLags { get; protected set; }
        
        /// <summary>
        /// Are unary resource used.
        /// </summary>
        public bool UseUnaryResources { get; protected set; }

        /// <summary>
        /// Are changeover times used.
        /// </summary>
        public bool UseChangeoverTimes { get; protected set; }

        /// <summary>
        /// Number of generated instances.
        /// </summary>
        public int NumberOfInstances { get; protected set; }

        /// <summary>
        /// Min start and completion time.
        /// </summary>
        public int MinValue { get; protected set; }

        /// <summary>
        /// Max start and completion time.
        /// </summary>
        public int MaxValue { get; protected set; }

        /// <summary>
        /// Minimal processing time.
        /// </summary>
        public int ProcessingTimeMin { get; protected set; }

        /// <summary>
        /// Maximal processing time.
        /// </summary>
        public int ProcessingTimeMax { get; protected set; }

        /// <summary>
        /// Release time factor.
        /// </summary>
        public double ReleaseTimeFactor { get; protected set; }

        /// <summary>
        /// Duedate factor.
        /// </summary>
        public double DuedateFactor { get; protected set; }

        /// <summary>
        /// Low tardiness cost.
        /// </summary>
        public int TardinessCostLow { get; protected set; }

        /// <summary>
        /// Middle tardiness cost.
        /// </summary>
        public int TardinessCostMiddle { get; protected set; }

        /// <summary>
        /// High tardiness cost.
        /// </summary>
        public int TardinessCostHigh { get; protected set; }

        /// <summary>
        /// Percentage rate indicating the 'strength' of sequence structure.
        /// </summary>
        public int SequenceRatio { get; protected set; }

        /// <summary>
        /// Percentage rate indicating the 'strength' of alternative branching structure.
        /// </summary>
        public int AlternativeRatio { get; protected set; }
        #endregion

        #region Public Interface Methods

        /// <summary>
        /// Loads generator settings from external Settings.txt file.
        /// </summary>
        public void LoadSettings()
        {
            SettingsProvider settingsProvider = new SettingsProvider(filePath);

            // A FormatException from parsing becomes an ApplicationException, so the controller
            // prints only the message. Other exception types from the provider pass through
            // unchanged.
            try 
            {  
                this.MinValue = settingsProvider.GetIntValueFromAppSettings("MinValue");
                this.MaxValue = settingsProvider.GetIntValueFromAppSettings("MaxValue");
                this.NumberOfInstances = settingsProvider.GetIntValueFromAppSettings("NumberOfInstances");
                this.ProcessingTimeMin = settingsProvider.GetIntValueFromAppSettings("ProcessingTimeMin");
                this.ProcessingTimeMax = settingsProvider.GetIntValueFromAppSettings("ProcessingTimeMax");
                this.ReleaseTimeFactor = settingsProvider.GetDoubleValueFromAppSettings("ReleaseTimeFactor");
                this.DuedateFactor = settingsProvider.GetDoubleValueFromAppSettings("DuedateFactor");
                this.TardinessCostLow = settingsProvider.GetIntValueFromAppSettings("TardinessCostLow");
                this.TardinessCostMiddle = settingsProvider.GetIntValueFromAppSettings("TardinessCostMiddle");
                this.TardinessCostHigh = settingsProvider.GetIntValueFromAppSettings("TardinessCostHigh");
                this.SequenceRatio = settingsProvider.GetIntValueFromAppSettings("SequenceRatio");
                this.AlternativeRatio = settingsProvider.GetIntValueFromAppSettings("AlternativeRatio");
            }
            catch(FormatException)
            {
                throw new ApplicationException("Invalid content of the settings file!");
            }

            // These flags are always false after loading, whatever the settings file holds.
            this.UseGeneralTimeLags = false;
            this.UseChangeoverTimes = false;
            this.UseUnaryResources = false;
            // CheckSettings is not virtual, so this call always runs the checks of this class.
            // That holds even on a derived object that declares its own CheckSettings with new. A
            // parse failure is reported before any range check.
            this.CheckSettings();
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Checkes the consistency of loaded settings.
        /// </summary>
        protected void CheckSettings()
        {
            // The checks run in this order, and the first failing one throws, so each load reports
            // only one message.
            this.CheckGeneralSettings();
            this.CheckTemporalFactors();
            this.CheckActivities();
            this.CheckTardinessCosts();
            this.CheckStructureProperties();
        }

        /// <summary>
        /// Checkes the consistency of general settings.
        /// </summary>
        protected void CheckGeneralSettings()
        {
            if (this.NumberOfInstances <= 0) 
            {
                throw new ApplicationException("Number of instnaces must be a positive integer!");
            }

            // The time window must span zero: MinValue strictly negative and MaxValue strictly
            // positive, for example -100 and 500.
            if (this.MinValue >= 0)
            {
                throw new ApplicationException("Min value must be a negative integer!");
            }

            if (this.MaxValue <= 0)
            {
                throw new ApplicationException("Max value must be a positive integer!");
            }
        }

        /// <summary>
        /// Checkes the consistency of factors related to temporal features.
        /// </summary>
        protected void CheckTemporalFactors()
        {
            // Zero is accepted for both factors; only negative values throw.
            if (this.ReleaseTimeFactor < 0)
            {
                throw new ApplicationException("Release time factor must be a positive number!");
            }

            if (this.DuedateFactor < 0)
            {
                throw new ApplicationException("Duedate factor must be a positive number!");
            }
        }

        /// <summary>
        /// Checkes the consistency of settings related to activities.
        /// </summary>
        protected void CheckActivities()
        {
            // Processing times must satisfy 0 < min <= max. Equal bounds such as 5 and 5 are
            // accepted.
            if (this.ProcessingTimeMin <= 0 || this.ProcessingTimeMax <= 0)
            {
                throw new ApplicationException("Minimal and maximal processing time must be a positive integer!");
            }

            if (this.ProcessingTimeMin > this.ProcessingTimeMax)
            {
                throw new ApplicationException("Minimal processing time is higher than maximal processing time!");
            }
        }

        /// <summary>
        /// Checkes the consistency of tardiness costs.
        /// </summary>
        protected void CheckTardinessCosts()
        {
            // Costs must satisfy 0 <= low <= middle <= high. Equal neighbours such as 1, 5, 5 are
            // accepted.
            if (this.TardinessCostLow < 0 || this.TardinessCostMiddle < 0 || this.TardinessCostHigh < 0)
            {
                throw new ApplicationException("Tardiness cost low/middle/max must be a non-negative integer!");
            }
        
            if (this.TardinessCostLow > this.TardinessCostMiddle)
            {
                throw new ApplicationException("Tardiness cost low is higher than tardiness cost middle!");
            }

            if (this.TardinessCostMiddle > this.TardinessCostHigh)
            {
                throw new ApplicationException("Tardiness cost middle is higher than tardiness cost high!");
            }
        }

        /// <summary>
        /// Checkes the consistency of settings related to structure.
        /// </summary>
        protected void CheckStructureProperties()
        {
            // Both ratios are percentages from 0 to 100 inclusive.
            if (this.SequenceRatio < 0 || this.SequenceRatio > 100)
            {
                throw new ApplicationException("Sequence ratio must be integer from interval <0,100>!");
            }

            if (this.AlternativeRatio < 0 || this.AlternativeRatio > 100)
            {
                throw new ApplicationException("Alternative ratio must be integer from interval <0,100>!");
            }
        }
        #endregion
    }
}
