using System;
using System.Collections.Generic;
using System.Linq;
using SchedulingWithAlternatives.SchedulingModels;
using SchedulingWithAlternatives.Exceptions;

namespace SchedulingWithAlternatives.ProblemHandlers
{
    /// <summary>
    /// Class capable of checking of any schema generator solution satisfies either the original problem requirements
    /// or cross-border requirements.
    /// </summary>
    class SolutionChecker
    {
        #region Protected fields

        protected Activity[] activities;

        protected Resource[] resources;

        protected TimeLags timeLags;

        protected ChangeoverTimes changeovers;

        protected bool[] inLabels;

        protected bool[] outLabels;

        protected int numberOfActivities;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor which initializes fields that are needed to perform any operation
        /// </summary>
        public SolutionChecker()
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Method that checks if the specific schedule satisfies all problem requirements
        /// </summary>
        /// <param name="activities">Activities of problem instance with startTime attribute filled</param>
        /// <param name="changeovers">Resource changeovers needed while performing activities</param>
        /// <param name="inLabels">InLabels for each activity (needed for cross-border problem)</param>
        /// <param name="outLabels">OutLabels for every activity (needed for cross-border problem)</param>
        /// <returns>True if specified schedule is feasible, otherwise false</returns>
        public bool IsScheduleFeasible(IActivity[] activities, IResource[] resources, TimeLags timeLags,
            ChangeoverTimes changeovers, bool[] inLabels, bool[] outLabels)
        {
            this.activities = (Activity[])activities;
            this.resources = (Resource[])resources;
            this.timeLags = timeLags;
            this.changeovers = changeovers;
            this.inLabels = inLabels;
            this.outLabels = outLabels;
            this.numberOfActivities = activities.Length;
            bool feasible = true;

            if (IsSelectionFeasible() == false)
            {
                Console.WriteLine("Selection is not feasible!");
                feasible = false;
            }

            if (IsTemporalFeasible() == false)
            {
                Console.WriteLine("Temporal constraints are not satisfied!");
                feasible = false;
            }

            if (IsResourceFeasible() == false)
            {
                Console.WriteLine("Resource constraints are not satisfied!");
                feasible = false;
            }

            this.activities = null;
            this.resources = null;
            this.timeLags = null;
            this.changeovers = null;
            this.inLabels = null;
            this.outLabels = null;
            this.numberOfActivities = 0;

            return feasible;
        }

        /// <summary>
        /// Method that checks whether the specified schedule satisfies all requirements
        /// of the formulated problem. Those requirements include temporal, resource and selection constraints.
        /// This method is an overload of IsScheduleFeasible method.
        /// </summary>
        /// <param name="optimizationProblem">The optimization problem that contains requirements
        /// that specific schedule needs to satisfy</param>
        /// <returns>True if specified schedule is feasible for formulated optimization problem,
        /// otherwise false</returns>
        public bool IsScheduleFeasible(IOptimizationProblem optimizationProblem)
        {
            return this.IsScheduleFeasible(optimizationProblem.Activities, optimizationProblem.Resources,
                optimizationProblem.TimeLags, optimizationProblem.ChangeoverTimes,
                optimizationProblem.InLabels, optimizationProblem.OutLabels);
        }

        #endregion

        #region Protected methods
        
        /// <summary>
        /// Check if activity selections make sense - at least one activity in each alternative
        /// should be scheduled
        /// </summary>
        /// <returns>True if the selections make sense, otherwise false</returns>
        protected bool IsSelectionFeasible()
        {
            for (int i = 0; i < this.numberOfActivities; i++)
            {
                var currentActivity = this.activities[i];
                if (IsPredecessorsSelectionFeasible(currentActivity, this.inLabels[i], currentActivity.Scheduled) == false)
                    return false;
                if (IsSuccessorsSelectionFeasible(currentActivity, this.outLabels[i], currentActivity.Scheduled) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the selection of the predecessors of the activity that is being
        /// observed is decided correctly
        /// </summary>
        /// <param name="activity">The activity which predecessor selection is checked</param>
        /// <param name="inLabel">InLabel of the observed activity</param>
        /// <param name="selection">Indicator if the specified activity is selected to be processed</param>
        /// <returns>True if the selection of predecessors is correct, otherwise false</returns>
        protected bool IsPredecessorsSelectionFeasible(Activity activity, bool inLabel, bool selection)
        {
            int scheduledPredecessors = 0;

            foreach (var predecessorId in activity.PredecessorsIds)
            {

                if (this.activities[predecessorId].Scheduled)
                    scheduledPredecessors++;
            }
            
            // special condition in which only one alternative is present prior to alternative block
            if (activity.PredecessorsIds.Length == 1 && this.outLabels[activity.PredecessorsIds[0]])
                return true;

            if (Convert.ToInt32(selection) * (inLabel ? 1 : activity.PredecessorsIds.Length)
                == scheduledPredecessors)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks if the selection of the successors of the activity that is being
        /// observed is decided correctly
        /// </summary>
        /// <param name="activity">The activity which successor selection is checked</param>
        /// <param name="outLabel">OutLabel of the observed activity</param>
        /// <param name="selection">Indicator if the specified activity is selected to be processed</param>
        /// <returns>True if the selection of successors is correct, otherwise false</returns>
        protected bool IsSuccessorsSelectionFeasible(Activity activity, bool outLabel, bool selection)
        {
            int scheduledSuccessors = 0;

            foreach (var successorId in activity.SuccessorsIds)
            {

                if (this.activities[successorId].Scheduled)
                    scheduledSuccessors++;
            }
            
            // special condition in which only one alternative is present after alternative block
            if (activity.SuccessorsIds.Length == 1 && this.inLabels[activity.SuccessorsIds[0]])
                return true;

            if (Convert.ToInt32(selection) * (outLabel ? 1 : activity.SuccessorsIds.Length)
                == scheduledSuccessors)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Check if all temporal relations are satisfied
        /// </summary>
        /// <returns>True if all temporal relations are satisfied, otherwise false</returns>
        protected bool IsTemporalFeasible()
        {
            for (int i = 0; i < this.numberOfActivities; i++)
            {
                var firstActivity = this.activities[i];

                if (firstActivity.Scheduled == false)
                    continue;

                for (int j = 0; j < this.numberOfActivities; j++)
                {
                    var secondActivity = this.activities[j];

                    if (secondActivity.Scheduled == false)
                        continue;

                    if (firstActivity.StartTime + this.timeLags[i, j] > secondActivity.StartTime)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if resource assignments and changeover times are feasible
        /// </summary>
        /// <returns>True if resource assignments and changeover times are feasible, otherwise false</returns>
        protected bool IsResourceFeasible()
        {
            for (int i = 0; i < this.numberOfActivities; i++)
            {
                var firstActivity = this.activities[i];

                if (firstActivity.Scheduled == false)
                    continue;

                for (int j = 0; j < this.numberOfActivities; j++)
                {
                    var secondActivity = this.activities[j];

                    if (secondActivity.Scheduled == false)
                        continue;

                    if (IsResourceConflict(firstActivity, secondActivity))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This method determines whether a resource conflict situation occurs when two activities
        /// are processed.
        /// </summary>
        /// <param name="firstActivity">First activity from the observed pair</param>
        /// <param name="secondActivity">Second activity from the observed pair</param>
        /// <returns>True if resource conflict occured, otherwise false</returns>
        protected bool IsResourceConflict(Activity firstActivity, Activity secondActivity)
        {
            // we are observing the same activity
            if (firstActivity.Id == secondActivity.Id)
                return false;

            // activities use different resource
            if (firstActivity.Resource.Id != secondActivity.Resource.Id)
                return false;

            // activities do not share any common resource
            HashSet<int> firstActivityUnits = new HashSet<int>(firstActivity.AssignedResourceUnits);

            foreach (var secondActivityUnit in secondActivity.AssignedResourceUnits)
            {
                if (firstActivityUnits.Contains(secondActivityUnit))
                    return OverlappingActivities(firstActivity, secondActivity);
            }

            return false;
        }

        /// <summary>
        /// This method determines whether the two activities that share a common resource unit overlap in processing or not
        /// </summary>
        /// <param name="firstActivity">First activity from the observed pair</param>
        /// <param name="secondActivity">Second activity from the observed pair</param>
        /// <returns>True if overlapping occured, otherwise false</returns>
        protected bool OverlappingActivities(Activity firstActivity, Activity secondActivity)
        {
            if (firstActivity.StartTime <= secondActivity.StartTime)
            {
                int changeoverTime = this.changeovers[firstActivity.Resource.Id, firstActivity.Id, secondActivity.Id];

                if (firstActivity.CompletionTime + changeoverTime > secondActivity.StartTime)
                    return true;
                else
                    return false;
            }
            else
            {
                int changeoverTime = this.changeovers[firstActivity.Resource.Id, secondActivity.Id, firstActivity.Id];

                if (secondActivity.CompletionTime + changeoverTime > firstActivity.StartTime)
                    return true;
                else
                    return false;
            }
        }

        #endregion
    }
}
