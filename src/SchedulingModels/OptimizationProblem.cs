using System;
using System.Collections.Generic;
using System.Linq;
using SchedulingWithAlternatives.ProblemHandlers;

namespace SchedulingWithAlternatives.SchedulingModels
{
    #region class OptimizationProblem
    /// <summary>
    /// Represents an optimization problem instance.
    /// </summary>
    internal class OptimizationProblem : IOptimizationProblem
    {
        /// <summary>
        /// A position in this list is the index used by Ntna, TimeLags and the precedence queries.
        /// AddActivity appends, so the order of adding sets that index.
        /// </summary>
        protected List<Activity> activities;
        protected List<Resource> resources;
        protected int numberOfActivities;

        #region constructors

        /// <summary>
        /// Creates a new empty instance of the optimization problem.
        /// </summary>
        /// <param name="minValue">Minimum value for all parameters but changeovers.</param>
        /// <param name="maxValue">Maximum time on machine (maximum value of timelags).</param>
        public OptimizationProblem(int minValue, int maxValue)
        {
            // Only the bounds are set here. The lists, TimeLags, ChangeoverTimes and Ntna stay
            // null until SetNumberOfActivities and SetNumberOfResources are called.
            MinValue = minValue;
            MaxValue = maxValue;
        }

        /// <summary>
        /// Creates a new empty instance of the optimization problem.
        /// </summary>
        /// <param name="numberOfActivities">Number of activities in the instance.</param>
        /// <param name="numberOfResources">Number of resources.</param>
        /// <param name="useChangeovers">Flag that indicates whether changover times are used.</param>
        /// <param name="minValue">Minimum value for all parameters but changeovers.</param>
        /// <param name="maxValue">Maximum time on machine (maximum value of timelags).</param>
        public OptimizationProblem(int numberOfActivities, int numberOfResources, bool useChangeovers, int minValue, int maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            this.numberOfActivities = numberOfActivities;
            this.activities = new List<Activity>(this.numberOfActivities);
            this.resources = new List<Resource>(numberOfResources);
            // MaxValue has to be assigned above, because TimeLags is built from it.
            this.TimeLags = new TimeLags(numberOfActivities, MaxValue);

            // Every pair starts at MinValue, the diagonal included. AssignAllAdditionalParameters
            // later overwrites all of them.
            for (int i = 0; i < this.numberOfActivities; i++)
            {
                for (int j = 0; j < this.numberOfActivities; j++)
                {
                    this.TimeLags[i, j] = this.MinValue;
                }
            }

            this.ChangeoverTimes = new ChangeoverTimes(numberOfResources, useChangeovers);
            this.Ntna = new NestedTemporalNetworkWithAlternatives(numberOfActivities);
        }

        #endregion constructors

        #region properties

        public IActivity[] Activities
        {
            // ToArray makes a new array on every call, so replacing elements in it leaves the list
            // unchanged.
            get { return this.activities.ToArray(); }
        }

        public IResource[] Resources
        {
            get { return this.resources.ToArray(); }
        }

        public NestedTemporalNetworkWithAlternatives Ntna { get; protected set; }

        public ChangeoverTimes ChangeoverTimes { get; protected set; }

        public TimeLags TimeLags { get; protected set; }

        public bool[] InLabels
        {
            get { return this.Ntna.InLabels; }
        }

        public bool[] OutLabels
        {
            get { return this.Ntna.OutLabels; }
        }

        public int MinValue { get; protected set; }

        public int MaxValue { get; protected set; }

        #endregion properties

        /// <summary>
        /// Sets the number of resources.
        /// </summary>
        /// <param name="numberOfResources">Number of resources.</param>
        /// <param name="useChangeovers">Flag that indicates whether changover times are used.</param>
        public void SetNumberOfResources(int numberOfResources, bool useChangeovers = false)
        {
            // Replaces the changeover table and drops any resources already added.
            this.ChangeoverTimes = new ChangeoverTimes(numberOfResources, useChangeovers);
            this.resources = new List<Resource>(numberOfResources);
        }

        /// <summary>
        /// Sets the number of activities.
        /// </summary>
        /// <param name="numberOfActivities">The number of activities.</param>
        public void SetNumberOfActivities(int numberOfActivities)
        {
            // Recreates the activities, time lags and network, which discards precedences and
            // labels already set. Call this before AddPrecedence and SetLabels. TimeLags uses the
            // current MaxValue.
            this.numberOfActivities = numberOfActivities;
            this.activities = new List<Activity>(this.numberOfActivities);
            this.TimeLags = new TimeLags(numberOfActivities, MaxValue);

            for (int i = 0; i < this.numberOfActivities; i++)
            {
                for (int j = 0; j < this.numberOfActivities; j++)
                {
                    this.TimeLags[i, j] = this.MinValue;
                }
            }

            Ntna = new NestedTemporalNetworkWithAlternatives(numberOfActivities);
        }

        /// <summary>
        /// Assigns all additional parameters.
        /// </summary>
        /// <exception cref="System.ApplicationException">Instance is not nested!</exception>
        public void AssignAllAdditionalParameters()
        {
            this.Ntna.FindTopology();
            // The vertex order is copied before renumbering because it maps each new position to
            // an old activity.
            var oldTopOrder = AuxiliaryMethods.CloneIntArray(this.Ntna.OrderOfVertices);

            var numOfActivities = this.activities.Count;
            // Copies the references because the list is cleared below.
            var oldActivities = new List<Activity>(numOfActivities);
            for (int i = 0; i < numOfActivities; i++)
            {
                oldActivities.Add(this.activities[i]);
            }

            // Topology is found again after reordering so that the branchings are assigned on the
            // renumbered network.
            this.Ntna.OrderTopologically();
            this.Ntna.FindTopology();
            this.Ntna.AssignAlternativeBranchings();

            this.activities.Clear();
            for (int i = 0; i < numOfActivities; i++)
            {
                // New position i takes the old activity at oldTopOrder[i]. For example, with
                // oldTopOrder {2, 0, 1}, old activity 2 becomes activity 0.
                var newActivity = new Activity(oldActivities[oldTopOrder[i]], i);
                this.AddActivity(newActivity);
            }

            // This must run after the rebuild, so that Activities[i] is the reordered activity. A
            // precedence pair gets the predecessor's processing time as its lag, so a processing
            // time of 5 gives a lag of 5. Every other pair gets MinValue.
            for (int i = 0; i < numOfActivities; i++)
            {
                for (int j = 0; j < numOfActivities; j++)
                {
                    if(this.IsPrecedence(i,j))
                    {
                        this.AddTimeLag(i, j, this.Activities[i].ProcessingTime);
                    }
                    else
                    {
                        this.AddTimeLag(i, j, this.MinValue);
                    }
                }
            }

            // Nesting is checked only after the activities and time lags are rewritten. When this
            // throws, the instance is left reordered, without precedence or border data.
            if(!this.Ntna.IsNested())
            {
                throw new ApplicationException("Instance is not nested!");
            }

            // Both steps read Ntna by list position, so they have to come after the reordering.
            this.AssignPrecedencesToActivities();
            this.AssignAlternativeBordersToActivities();
        }

        /// <summary>
        /// Adds the activity.
        /// </summary>
        /// <param name="activity">The activity that should be added.</param>
        public void AddActivity(IActivity activity)
        {
            // The cast throws InvalidCastException for an IActivity that is not an Activity.
            this.activities.Add((Activity)activity);
        }

        /// <summary> Adds the resource.
        /// </summary>
        /// <param name="resource">The resource that should be added.</param>
        public void AddResource(IResource resource)
        {
            // The cast throws InvalidCastException for an IResource that is not a Resource.
            this.resources.Add((Resource)resource);
        }

        /// <summary>
        /// Adds the precedence between activities.
        /// </summary>
        /// <param name="predecessorId">Predecessor id.</param>
        /// <param name="successorId">Successor id.</param>
        public void AddPrecedence(int predecessorId, int successorId)
        {
            Ntna.AddPrecedence(predecessorId, successorId);
        }

        /// <summary>
        /// Removes the precedence between activities.
        /// </summary>
        /// <param name="predecessorId">Predecessor id.</param>
        /// <param name="successorId">Successor id.</param>
        public void RemovePrecedence(int predecessorId, int successorId)
        {
            Ntna.RemovePrecedence(predecessorId, successorId);
        }

        /// <summary>
        /// Adds the time lag between activities.
        /// </summary>
        /// <param name="predecessorId">Predecessor id.</param>
        /// <param name="successorId">Successor id.</param>
        /// <param name="timeLagValue">The time lag value.</param>
        public void AddTimeLag(int predecessorId, int successorId, int timeLagValue)
        {
            // Overwrites any earlier value for the pair.
            TimeLags[predecessorId, successorId] = timeLagValue;
        }

        /// <summary>
        /// Adds the changeover time.
        /// </summary>
        /// <param name="resourceId">Resource id.</param>
        /// <param name="predecessorId">Predecessor id.</param>
        /// <param name="successorId">Successor id.</param>
        /// <param name="changeoverTimeValue">The changeover time value.</param>
        public void AddChangeoverTime(int resourceId, int predecessorId, int successorId, int changeoverTimeValue)
        {
            ChangeoverTimes[resourceId, predecessorId, successorId] = changeoverTimeValue;
        }

        /// <summary>
        /// Adds the resource activities ids for changeover times.
        /// </summary>
        /// <param name="resourceIndex">Resource index.</param>
        /// <param name="activitiesIds">All possibly activities ids on that resource.</param>
        public void AddResourceActivitiesIdsForChangeoverTimes(int resourceIndex, int[] activitiesIds)
        {
            ChangeoverTimes.AddActivitiesIdsForResource(resourceIndex, activitiesIds);
        }

        /// <summary>
        /// Sets the labels.
        /// </summary>
        /// <param name="activityId">The activity id.</param>
        /// <param name="inLabel">The in label value.</param>
        /// <param name="outLabel">The out label value.</param>
        public void SetLabels(int activityId, bool inLabel, bool outLabel)
        {
            Ntna.SetLabels(activityId, inLabel, outLabel);
        }

        /// <summary>
        /// Determines whether the activity is predecessor of given activity.
        /// </summary>
        /// <param name="predecessorId">Predecessor activity id.</param>
        /// <param name="successorId">Successor activity id.</param>
        /// <returns>
        /// True if activity is predecessor, false otherwise.
        /// </returns>
        public bool IsPrecedence(int predecessorId, int successorId)
        {
            return Ntna.IsPrecedence(predecessorId, successorId);
        }

        /// <summary>
        /// Determines whether given schedule is feasible.
        /// </summary>
        /// <returns>True if feasible, and false if not</returns>
        public bool IsScheduleFeasible()
        {
            // A new checker is created on every call.
            var checker = new SolutionChecker();
            return checker.IsScheduleFeasible(this);
        }

        /// <summary>
        /// Assigns the precedences to activities.
        /// </summary>
        protected void AssignPrecedencesToActivities()
        {
            for (int i = 0; i < this.activities.Count; i++)
            {
                var predecessors = new List<int>();
                var successors = new List<int>();

                for (int j = 0; j < this.activities.Count; j++)
                {
                    // This direction is tested first, so a pair that holds both ways is listed
                    // only as a successor.
                    if (Ntna.IsPrecedence(i,j))
                    {
                        successors.Add(this.activities[j].Id);
                    }
                    else if (Ntna.IsPrecedence(j, i))
                    {
                        predecessors.Add(this.activities[j].Id);
                    }
                }

                this.activities[i].PredecessorsIds = predecessors.ToArray();
                this.activities[i].SuccessorsIds = successors.ToArray();
            }
        }

        /// <summary>
        /// Assigns the alternative borders to activities.
        /// </summary>
        protected void AssignAlternativeBordersToActivities()
        {
            for (int i = 0; i < this.activities.Count; i++)
            {
                // Values are copied from Ntna by list position.
                this.activities[i].NearestOpenAltId = Ntna.NearestOpenAlts[i];
                this.activities[i].NearestCloseAltId = Ntna.NearestCloseAlts[i];
            }
        }
    }
    #endregion class OptimizationProblem
}
