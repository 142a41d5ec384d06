namespace SchedulingWithAlternatives.SchedulingModels
{
    /// <summary>
    /// Represents activity in multi-mode RCPSP (MRCPSP).
    /// </summary>
    class MultiModeActivity : Activity
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the SchedulingWithAlternatives.SchedulingModels.MultiModeActivity
        /// </summary>
        /// <param name="id">Activity identifier.</param>
        /// <param name="numberOfModes">Number of modes.</param>
        /// <param name="releaseTime">Release time.</param>
        /// <param name="duedate">Duedate.</param>
        /// <param name="deadline">Deadline.</param>
        /// <param name="processingCost">Processing cost rate.</param>
        /// <param name="tardinessCost">Tardiness cost rate.</param>
        /// <param name="minValue">Minimal value of starting times (minValue &lt; 0).</param>
        public MultiModeActivity(int id, int numberOfModes, int releaseTime, int duedate, int deadline, int processingCost, int tardinessCost, int minValue)
            : base(id, id.ToString(), 0, null, 0, releaseTime, duedate, deadline, tardinessCost, processingCost, minValue)
        {
            // The mode arrays are sized once here, and a negative count throws OverflowException.
            // A mode not yet given to DefineMode keeps a null resource and zero demand and
            // processing time.
            this.NumberOfModes = numberOfModes;

            this.Resources = new Resource[this.NumberOfModes];
            this.ResourceDemands = new int[this.NumberOfModes];
            this.ProcessingTimes = new int[this.NumberOfModes];
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Number of modes.
        /// </summary>
        public int NumberOfModes { get; protected set; }

        /// <summary>
        /// Required resources under modes.
        /// </summary>
        public Resource[] Resources { get; protected set; }

        /// <summary>
        /// Resource demands under modes.
        /// </summary>
        public int[] ResourceDemands { get; protected set; }

        /// <summary>
        /// Processing time under modes.
        /// </summary>
        public int[] ProcessingTimes { get; protected set; }
        #endregion

        #region Public Interface Methods

        /// <summary>
        /// Assigns resource requirement and demand, and processing time under the given mode.
        /// </summary>
        /// <param name="mode">Mode.</param>
        /// <param name="resource">Resource.</param>
        /// <param name="resourceDemand">Resource demands.</param>
        /// <param name="processingTime">Processing time.</param>
        public void DefineMode(int mode, Resource resource, int resourceDemand, int processingTime)
        {
            // Modes are numbered from zero, so valid values run from 0 to NumberOfModes - 1.
            if (mode < 0 || mode >= this.NumberOfModes)
            {
                throw new System.ApplicationException("Invalid number of modes!");
            }
            // The three arrays share the mode index, so entry k of each describes mode k. Calling
            // again with the same mode overwrites all three.
            this.Resources[mode] = resource;
            this.ResourceDemands[mode] = resourceDemand;
            this.ProcessingTimes[mode] = processingTime;            
        }
        #endregion
    }
}
