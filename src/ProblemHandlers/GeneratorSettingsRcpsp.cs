using System;

namespace SchedulingWithAlternatives.ProblemHandlers
{
    /// <summary>
    /// A class for reading and using settings of the instance generator for RCPSP with alternatives.
    /// </summary>
    class GeneratorSettingsRcpsp : GeneratorSettings
    {
        #region Constructors

        /// <summary>
        ///  Instantiates a new instance of the SchedulingWithAlternatives.ProblemHandlers.GeneratorSettingsRcpsp class.
        /// </summary>
        /// <param name="filePath">Path to the settings file.</param>
        public GeneratorSettingsRcpsp(string filePath) : base(filePath)
        {
        }
        #endregion
        
        #region Public properties

        /// <summary>
        /// Number of (non-virtual) activities.
        /// </summary>
        public int NumberOfActivities { get; protected set; }

        /// <summary>
        /// Number of resources minimum.
        /// </summary>
        public int NumberOfResourcesMin { get; protected set; }

        /// <summary>
        /// Number of resources maximum.
        /// </summary>
        public int NumberOfResourcesMax { get; protected set; }

        /// <summary>
        /// Resource capacity minimum.
        /// </summary>
        public int CapacityMin { get; protected set; }

        /// <summary>
        /// Resource capacity maximum.
        /// </summary>
        public int CapacityMax { get; protected set; }

        /// <summary>
        /// Deadline factor.
        /// </summary>
        public double DeadlineFactor { get; protected set; }

        /// <summary>
        /// Demand per resource minimum.
        /// </summary>
        public int DemandMin { get; protected set; }

        /// <summary>
        /// Demand per resource maximum.
        /// </summary>
        public int DemandMax { get; protected set; }

        /// <summary>
        /// Processing cost minimum.
        /// </summary>
        public int ProcessingCostMin { get; protected set; }

        /// <summary>
        /// Processing cost maximum.
        /// </summary>
        public int ProcessingCostMax { get; protected set; }

        /// <summary>
        /// Number of parallel branches (after open alternative) minimum.
        /// </summary>
        public int ParallelBranchesMin { get; protected set; }

        /// <summary>
        /// Number of parallel branches (after open alternative) maximum.
        /// </summary>
        public int ParallelBranchesMax { get; protected set; }

        /// <summary>
        /// Number of alternative branches minimum.
        /// </summary>
        public int AlternativeBranchesMin { get; protected set; }

        /// <summary>
        /// Number of alternative branches maximum.
        /// </summary>
        public int AlternativeBranchesMax { get; protected set; }

        /// <summary>
        /// Percentage rate indicating the 'strength' of positive time-lags in the network.
        /// </summary>
        public int PositiveTimeLagsRatio { get; protected set; }

        /// <summary>
        /// Percentage rate indicating the 'strength' of negative time-lags in the network.
        /// </summary>
        public int NegativeTimeLagsRatio { get; protected set; }

        /// <summary>
        /// Positive time-lag minimum.
        /// </summary>
        public int PositiveTimeLagMin { get; protected set; }

        /// <summary>
        /// Positive time-lag maximum.
        /// </summary>
        public int PositiveTimeLagMax { get; protected set; }

        /// <summary>
        /// Negative time-lag minimum.
        /// </summary>
        public int NegativeTimeLagMin { get; protected set; }

        /// <summary>
        /// Negative time-lag maximum.
        /// </summary>
        public int NegativeTimeLagMax { get; protected set; }

        /// <summary>
        /// Changeover time minimum.
        /// </summary>
        public int ChangeoverMin { get; protected set; }

        /// <summary>
        /// Changeover time maximum.
        /// </summary>
        public int ChangeoverMax { get; protected set; }
        #endregion

        #region Public Interface Methods
        /// <summary>
        /// Loads settings of the instance generator from external settings file.
        /// </summary>
        new public void LoadSettings()
        {
            // LoadSettings is declared with new, so a call through a GeneratorSettings reference
            // runs only the base version and these properties keep their default of zero. The base
            // settings are read first.
            base.LoadSettings();
            // This provider reads the same file as base.LoadSettings, through the filePath field.
            SettingsProvider settingsProvider = new SettingsProvider(this.filePath);

            try
            {
                // Only a FormatException raised while reading values becomes an
                // ApplicationException. Anything else the provider throws passes through
                // unchanged.
                this.NumberOfActivities = settingsProvider.GetIntValueFromAppSettings("NumberOfActivities");
                this.NumberOfResourcesMin = settingsProvider.GetIntValueFromAppSettings("NumberOfResourcesMin");
                this.NumberOfResourcesMax = settingsProvider.GetIntValueFromAppSettings("NumberOfResourcesMax");
                this.CapacityMin = settingsProvider.GetIntValueFromAppSettings("CapacityMin");
                this.CapacityMax = settingsProvider.GetIntValueFromAppSettings("CapacityMax");
                // DeadlineFactor is the only setting read as a double.
                this.DeadlineFactor = settingsProvider.GetDoubleValueFromAppSettings("DeadlineFactor");
                this.DemandMin = settingsProvider.GetIntValueFromAppSettings("DemandMin");
                this.DemandMax = settingsProvider.GetIntValueFromAppSettings("DemandMax");
                this.ProcessingCostMin = settingsProvider.GetIntValueFromAppSettings("ProcessingCostMin");
                this.ProcessingCostMax = settingsProvider.GetIntValueFromAppSettings("ProcessingCostMax");
                this.ParallelBranchesMin = settingsProvider.GetIntValueFromAppSettings("ParallelBranchesMin");
                this.ParallelBranchesMax = settingsProvider.GetIntValueFromAppSettings("ParallelBranchesMax");
                this.AlternativeBranchesMin = settingsProvider.GetIntValueFromAppSettings("AlternativeBranchesMin");
                this.AlternativeBranchesMax = settingsProvider.GetIntValueFromAppSettings("AlternativeBranchesMax");
                this.PositiveTimeLagsRatio = settingsProvider.GetIntValueFromAppSettings("PositiveTimeLagsRatio");
                this.NegativeTimeLagsRatio = settingsProvider.GetIntValueFromAppSettings("NegativeTimeLagsRatio");
                this.PositiveTimeLagMin = settingsProvider.GetIntValueFromAppSettings("PositiveTimeLagMin");
                this.PositiveTimeLagMax = settingsProvider.GetIntValueFromAppSettings("PositiveTimeLagMax");
                this.NegativeTimeLagMin = settingsProvider.GetIntValueFromAppSettings("NegativeTimeLagMin");
                this.NegativeTimeLagMax = settingsProvider.GetIntValueFromAppSettings("NegativeTimeLagMax");

                // Changeover times are not read from the file. Both are always zero here, so no
                // file key can change them.
                this.ChangeoverMin = 0;
                this.ChangeoverMax = 0;
            }
            catch (FormatException)
            {
                throw new ApplicationException("Invalid content of the settings file!");
            }
            // Validation runs outside the try, so its specific ApplicationException messages reach
            // the caller instead of the generic format error.
            this.CheckSettings();
        }
        #endregion
            
        #region Protected methods

        /// <summary>
        /// Checkes the consistency of loaded settings.
        /// </summary>
        new protected void CheckSettings()
        {
            // The checks run in this order and the first failing one throws, so each load reports
            // only one violation. These checks are also declared with new, so base.CheckSettings
            // calls the base class's own versions, not the ones here.
            base.CheckSettings();
            CheckGeneralSettings();
            CheckResourceEnvironment();
            CheckTemporalFactors();
            CheckActivities();
            CheckStructureProperties();
            CheckTimeLags();
        }

        /// <summary>
        /// Checkes the consistency of general settings.
        /// </summary>
        new protected void CheckGeneralSettings()
        {
            // This must hold for the branch limits in CheckStructureProperties, which are based on
            // NumberOfActivities - 2.
            if (this.NumberOfActivities <= 0)
            {
                throw new ApplicationException("Number of activities must be a positive integer!");
            }
        }

        /// <summary>
        /// Checkes the consistency of resource environment.
        /// </summary>
        protected void CheckResourceEnvironment()
        {
            if(this.NumberOfResourcesMin <= 0 || this.NumberOfResourcesMax <= 0)
            {
                throw new ApplicationException("Minimal and maximal number of resources must be a positive integer!");
            }

            if(this.NumberOfResourcesMin > this.NumberOfResourcesMax)
            {
                throw new ApplicationException("Minimal number of resources is higher than maximal number of resources!");
            }

            if (this.CapacityMin <= 0 || this.CapacityMax <= 0)
            {
                throw new ApplicationException("Minimal and maximal capacity must be a positive integer!");
            }

            if(this.CapacityMin > this.CapacityMax)
            {
                throw new ApplicationException("Minimal capacity is higher than maximal capacity!");
            }

            // The smallest demand must fit the smallest capacity; for example, CapacityMin 3
            // rejects DemandMin 4. DemandMax is not compared with any capacity here. The sign of
            // the demands is checked only later, in CheckActivities.
            if(this.DemandMin > this.CapacityMin)
            {
                throw new ApplicationException("Minimal demand is higher than minimal capacity!");
            }
        }
        
        /// <summary>
        /// Checkes the consistency of factors related to temporal constraints.
        /// </summary>
        new protected void CheckTemporalFactors()
        {
            // Zero passes this check; only negative factors are rejected.
            if (this.DeadlineFactor < 0)
            {
                throw new ApplicationException("Deadline factor must be a positive number!");
            }
        }

        /// <summary>
        /// Cheskes the consistency of settings related to activites.
        /// </summary>
        new protected void CheckActivities()
        {
            // Zero demand is allowed, whereas capacity and processing cost must be at least one.
            if (this.DemandMin < 0 || this.DemandMax < 0)
            {
                throw new ApplicationException("Minimal and maximal demand must be a non-negative integer!");
            }

            if (this.DemandMin > this.DemandMax)
            {
                throw new ApplicationException("Minimal demand is higher than maximal dmeand!");
            }

            if(this.ProcessingCostMin <= 0 || this.ProcessingCostMax <= 0)
            {
                throw new ApplicationException("Minimal and maximal processing cost must be a positive integer!");
            }

            if(this.ProcessingCostMin > this.ProcessingCostMax)
            {
                throw new ApplicationException("Minimal processing cost is higher than maximal processing cost!");
            }
        }

        /// <summary>
        /// Cheskes the consistency of settings related to structure.
        /// </summary>
        new protected void CheckStructureProperties()
        {
            if (this.AlternativeBranchesMin <= 0 || this.AlternativeBranchesMax <= 0)
            {
                throw new ApplicationException("Minimal and maximal number of alternative branches must be a positive integer!");
            }

            if(this.AlternativeBranchesMin > this.AlternativeBranchesMax)
            {
                throw new ApplicationException("Minimal number of alternative branches is higher than maximal number of alternative branches!");
            }

            // Both branch maxima are capped at NumberOfActivities - 2; for example, 10 activities
            // allow at most 8 alternative and 8 parallel branches. With one or two activities no
            // setting passes, because each minimum must be at least one.
            if(this.AlternativeBranchesMax > this.NumberOfActivities - 2)
            {
                throw new ApplicationException("Maximal number of alternative branches is too high with respect to the number of activities!");
            }

            if (this.ParallelBranchesMin <= 0 || this.ParallelBranchesMax <= 0)
            {
                throw new ApplicationException("Minimal and maximal number of parallel branches must be a positive integer!");
            }

            if (this.ParallelBranchesMin > this.ParallelBranchesMax)
            {
                throw new ApplicationException("Minimal number of parallel branches is higher than maximal number of parallel branches!");
            }

            if (this.ParallelBranchesMax > this.NumberOfActivities - 2)
            {
                throw new ApplicationException("Maximal number of parallel branches is too high with respect to the number of activities!");
            }
        }

        /// <summary>
        /// Checkes the consistency of settings reated to temporal constraints.
        /// </summary>
        protected void CheckTimeLags()
        {
            // Both ratios are percentages from 0 to 100 inclusive and are checked separately, so
            // their sum may exceed 100.
            if (this.PositiveTimeLagsRatio < 0 || this.PositiveTimeLagsRatio > 100)
            {
                throw new ApplicationException("Positive time-lags ratio must be integer from interval <0,100>!");
            }

            if (this.NegativeTimeLagsRatio < 0 || this.NegativeTimeLagsRatio > 100)
            {
                throw new ApplicationException("Negative time-lags ratio must be integer from interval <0,100>!");
            }

            // A positive time-lag of zero is allowed.
            if (this.PositiveTimeLagMin < 0 || this.PositiveTimeLagMax < 0)
            {
                throw new ApplicationException("Minimal and maximal postitive time-lag must be a non-negative integers!");
            }

            if (this.PositiveTimeLagMin > this.PositiveTimeLagMax)
            {
                throw new ApplicationException("Minimal postitive time-lag is higher than maximal postitive time-lag!");
            }

            // Negative lags must be zero or below, so the minimum has the larger magnitude: Min
            // -10 with Max -2 passes, while Min -2 with Max -10 fails.
            if (this.NegativeTimeLagMin > 0 || this.NegativeTimeLagMax > 0)
            {
                throw new ApplicationException("Minimal and maximal negative time-lag must be a non-positive integers!");
            }

            if (this.NegativeTimeLagMin > this.NegativeTimeLagMax)
            {
                throw new ApplicationException("Minimal negative time-lag is higher than maximal negative time-lag!");
            }

        }

        #endregion
    }
}
