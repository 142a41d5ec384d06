namespace SchedulingWithAlternatives.SchedulingModels
{
    #region interface IActivity
    /// <summary>
    /// Represents an activity interface.
    /// </summary>
    internal interface IActivity
    {
        /// <summary>
        /// Gets the activity identifier.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets the name of the activity.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the processing time of the activity.
        /// </summary>
        int ProcessingTime { get; }

        /// <summary>
        /// Gets the release time of the activity.
        /// </summary>
        int ReleaseTime { get; }

        /// <summary>
        /// Gets the duedate of the activity.
        /// </summary>
        int Duedate { get; }

        /// <summary>
        /// Gets the deadline of the activity.
        /// </summary>
        int Deadline { get; }

        /// <summary>
        /// Gets the tardiness cost per unit of activity time.
        /// </summary>
        int TardinessCost { get; }

        /// <summary>
        /// Gets the cost per unit of activity processing.
        /// </summary>
        int ProcessingCost { get; }

        /// <summary>
        /// Gets the resource to which activity is assigned.
        /// </summary>
        IResource Resource { get; }

        /// <summary>
        /// Gets the resource demand of activity.
        /// </summary>
        int ResourceDemand { get; }

        /// <summary>
        /// Gets or sets the predecessors identifiers.
        /// </summary>
        int[] PredecessorsIds { get; set; }

        /// <summary>
        /// Gets or sets the successors identifiers.
        /// </summary>
        int[] SuccessorsIds { get; set; }

        /// <summary>
        /// Gets or sets the nearest location that leads to the beginnig of the current alternative.
        /// </summary>
        int NearestOpenAltId { get; set; }

        /// <summary>
        /// Gets or sets the nearest location that leads to the end of the current alternative.
        /// </summary>
        int NearestCloseAltId { get; set; }

        /// <summary>
        /// Gets the start time of activity.
        /// </summary>
        int StartTime { get; }

        /// <summary>
        /// Gets the assigned resource units.
        /// </summary>
        int[] AssignedResourceUnits { get; }

        /// <summary>
        /// Gets a value indicating whether activity is selected.
        /// </summary>
        bool Selected { get; }

        /// <summary>
        /// Gets the completion time of activity.
        /// </summary>
        int CompletionTime { get; }

        /// <summary>
        /// Gets minimum value parameter.
        /// </summary>
        int MinValue { get; }

        /// <summary>
        /// Gets a string representation of the activity in an instance format.
        /// </summary>
        /// <returns>A string representing the activity.</returns>
        string GetInstanceString();

        /// <summary>
        /// Sets the starting time and assigned resource units of activity.
        /// </summary>
        /// <param name="startTime">Activity starting time.</param>
        /// <param name="assignedResourceUnits">The assigned resource units.</param>
        void Schedule(int startTime, int[] assignedResourceUnits);

        /// <summary>
        /// Returns the activity to unscheduled state.
        /// </summary>
        void Unschedule();
    }
    #endregion interface IActivity
}
