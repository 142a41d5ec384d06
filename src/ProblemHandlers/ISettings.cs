namespace SchedulingWithAlternatives.ProblemHandlers
{
    #region interface ISettings
    /// <summary>
    /// Represents a settings interface.
    /// </summary>
    internal interface ISettings
    {
        /// <summary>
        /// Gets the maximum value (maximum time on machine).
        /// </summary>
        int MaxValue { get; }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        int MinValue { get; }

        /// <summary>
        /// Gets a value indicating whether to use general time lags.
        /// </summary>
        bool UseGeneralTimeLags { get; }

        /// <summary>
        /// Gets a value indicating whether to use changeover times.
        /// </summary>
        bool UseChangeoverTimes { get; }

        /// <summary>
        /// Gets a value indicating whether to use unary resources.
        /// </summary>
        bool UseUnaryResources { get; }

        /// <summary>
        /// Loads the settings.
        /// </summary>
        void LoadSettings();
    }
    #endregion interface ISettings
}
