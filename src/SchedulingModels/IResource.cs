namespace SchedulingWithAlternatives.SchedulingModels
{
    #region interface IResource
    /// <summary>
    /// Represents a resource interface.
    /// </summary>
    internal interface IResource
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the capacity.
        /// </summary>
        int Capacity { get; }
    }
    #endregion interface IResource
}
