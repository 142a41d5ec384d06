using SchedulingWithAlternatives.ProblemHandlers;

namespace SchedulingWithAlternatives.SchedulingModels
{
    #region interface IOptimizationProblem
    /// <summary>
    /// Represents an optimization problem interface.
    /// </summary>
    internal interface IOptimizationProblem
    {
        /// <summary>
        /// Gets all the activities.
        /// </summary>
        IActivity[] Activities { get; }

        /// <summary>
        /// Gets all the resources.
        /// </summary>
        IResource[] Resources { get; }

        /// <summary>
        /// Gets the changeover times.
        /// </summary>
        ChangeoverTimes ChangeoverTimes { get; }

        /// <summary>
        /// Gets the time lags.
        /// </summary>
        TimeLags TimeLags { get; }

        /// <summary>
        /// Gets the in labels.
        /// </summary>
        bool[] InLabels { get; }

        /// <summary>
        /// Gets the out labels.
        /// </summary>
        bool[] OutLabels { get; }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        int MinValue { get; }

        /// <summary>
        /// Gets the maximum value (maximum time on machine).
        /// </summary>
        int MaxValue { get; }

        /// <summary>
        /// Adds the activity.
        /// </summary>
        /// <param name="activity">The activity that should be added.</param>
        void AddActivity(IActivity activity);

        /// <summary>
        /// Adds the resource.
        /// </summary>
        /// <param name="resource">The resource that should be added.</param>
        void AddResource(IResource resource);

        /// <summary>
        /// Adds the precedence between activities.
        /// </summary>
        /// <param name="predecessorId">Predecessor id.</param>
        /// <param name="successorId">Successor id.</param>
        void AddPrecedence(int predecessorId, int successorId);

        /// <summary>
        /// Adds the time lag between activities.
        /// </summary>
        /// <param name="predecessorId">Predecessor id.</param>
        /// <param name="successorId">Successor id.</param>
        /// <param name="timeLagValue">The time lag value.</param>
        void AddTimeLag(int predecessorId, int successorId, int timeLagValue);

        /// <summary>
        /// Adds the changeover time.
        /// </summary>
        /// <param name="resourceId">Resource id.</param>
        /// <param name="predecessorId">Predecessor id.</param>
        /// <param name="successorId">Successor id.</param>
        /// <param name="changeoverTimeValue">The changeover time value.</param>
        void AddChangeoverTime(int resourceId, int predecessorId, int successorId, int changeoverTimeValue);

        /// <summary>
        /// Adds the resource activities ids for changeover times.
        /// </summary>
        /// <param name="resourceIndex">Resource index.</param>
        /// <param name="activitiesIds">All possibly activities ids on that resource.</param>
        void AddResourceActivitiesIdsForChangeoverTimes(int resourceIndex, int[] activitiesIds);

        /// <summary>
        /// Sets the labels.
        /// </summary>
        /// <param name="activityId">The activity id.</param>
        /// <param name="inLabel">The in label value.</param>
        /// <param name="outLabel">The out label value.</param>
        void SetLabels(int activityId, bool inLabel, bool outLabel);

        /// <summary>
        /// Determines whether the activity is predecessor of given activity.
        /// </summary>
        /// <param name="predecessorId">Predecessor activity id.</param>
        /// <param name="successorId">Successor activity id.</param>
        /// <returns>True if activity is predecessor, false otherwise.</returns>
        bool IsPrecedence(int predecessorId, int successorId);

        /// <summary>
        /// Assigns all additional parameters.
        /// </summary>
        void AssignAllAdditionalParameters();

        /// <summary>
        /// Determines whether given schedule is feasible.
        /// </summary>
        /// <returns>True if feasible, and false if not</returns>
        bool IsScheduleFeasible();
    }
    #endregion interface IOptimizationProblem
}
