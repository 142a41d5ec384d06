using System.Collections.Generic;
using System.Linq;

namespace SchedulingWithAlternatives.SchedulingModels
{
    /// <summary>
    /// A class for representing alternative branching in P|alt|Cmax problem.
    /// </summary>
    class AlternativeBranching
    {
        #region Attributes

        /// <summary>
        /// Activities in alternative branches eg. opening activity, closing activity and other.
        /// </summary>
        protected SortedSet<Activity> activities;

        /// <summary>
        /// Activities in alternative branches eg. opening activity, closing activity and other.
        /// </summary>
        protected Activity[] arrayOfActivities;

        /// <summary>
        /// Number of branches which depends on the number of successors of the opening alternative activity.
        /// </summary>
        protected int numberOfBranches;

        /// <summary>
        /// Opening alternative activity.
        /// </summary>
        protected Activity openAltActivity;

        /// <summary>
        /// Closing alternative activity.
        /// </summary>
        protected Activity closeAltActivity;
        #endregion

        #region Public properties

        /// <summary>
        /// Parallel branches in the given alternative branching.
        /// </summary>
        public Branch[] Branches { get; protected set; }

        /// <summary>
        /// The furthest existing opening alternative activity in the alternative branching (if exists).
        /// </summary>
        public Activity FurthestOpenAltActivity { get; protected set; }

        /// <summary>
        /// The furthest existing closing alternative activity in the alternative branching (if exists).
        /// </summary>
        public Activity FurthestCloseAltActivity { get; protected set; }
        #endregion
        
        #region Public Interface Methods

        /// <summary>
        /// Instantiates a new instance of the SchedulingWithAlternatives.SchedulingModels.AlternativeBranching
        /// </summary>
        /// <param name="activities">All activities.</param>
        /// <param name="openAltActivity">Opening alternative activity.</param>
        public AlternativeBranching(Activity[] activities, Activity openAltActivity)
        {
            this.openAltActivity = openAltActivity;
            // The closing activity is looked up through the first successor of the opening one.
            // The opening activity therefore needs at least one successor, and every branch is
            // taken to end at this same closing activity.
            this.closeAltActivity = activities[activities[this.openAltActivity.SuccessorsIds[0]].NearestCloseAltId];

            this.activities = new SortedSet<Activity>();
            this.arrayOfActivities = null;
            this.numberOfBranches = this.openAltActivity.SuccessorsIds.Length;

            // FindFurthestBranching only reads neighbour ids, so it can run before the set is
            // filled. The opening activity goes in before the branches and the closing one after
            // them. The set keeps an activity reached twice only once.
            this.FindFurthestBranching(activities);
            this.activities.Add(this.openAltActivity);       // adding opening alternative activity
            this.FindAllBranches(activities);
            this.activities.Add(this.closeAltActivity);      // adding closing alternative activity
        }

        /// <summary>
        /// All activites in an alternative branching.
        /// </summary>
        public Activity[] Activities
        {
            // The set is turned into an array on the first read and then dropped, so nothing may
            // add to it afterwards. The branch search must not run again once Activities has been
            // read.
            get
            {
                if (arrayOfActivities == null)
                {
                    this.arrayOfActivities = this.activities.ToArray();    // convert to sorted array (increasing id) on the first call
                    this.activities = null;                                // release temporary store
                }
                return this.arrayOfActivities;
            }
        }
        
        /// <summary>
        /// Shows a branch that contains a given activity.
        /// </summary>
        /// <param name="activity">Activity.</param>
        /// <returns>Branch in issue.</returns>
        public Branch GetBranchContainingActivity(Activity activity)
        {
            // The first branch holding the activity wins. The opening and closing activities are
            // never added to a branch, so asking for either of them throws.
            foreach (Branch branch in this.Branches)
            {
                if (branch.ContainsActivity(activity)) return branch;
            }

            throw new System.ApplicationException("Branch no found!");
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Finds all parallel branches of the alternative branching.
        /// </summary>
        /// <param name="activities">All activities.</param>
        protected void FindAllBranches(Activity[] activities)
        {
            // There is one branch per successor of the opening activity, and branch i is grown
            // breadth-first from successor i.
            this.Branches = new Branch[this.numberOfBranches]; 

            for (int i = 0; i < this.numberOfBranches; i++)
            {
                Branch branch = new Branch();
                this.Branches[i] = branch;
                Activity firstActivity = activities[this.openAltActivity.SuccessorsIds[i]];
                branch.AddActivity(firstActivity);
                this.activities.Add(firstActivity);

                Queue<Activity> activitiesToExploreQueue = new Queue<Activity>();
                activitiesToExploreQueue.Enqueue(firstActivity);

                while(activitiesToExploreQueue.Count > 0)
                {
                    ExploreNextActivity(branch, activities, activitiesToExploreQueue);
                }
            }
        }
        
        /// <summary>
        /// Explores the successors of the next activity in the parallel branch.
        /// !!!! RLS of successors of an open alternative cannot be higher than RLS of close alternative !!!
        /// </summary>
        /// <param name="branch">Branch to explore.</param>
        /// <param name="activities">All activities.</param>
        /// <param name="activitiesToExploreQueue">Queue of activities.</param>
        protected void ExploreNextActivity(Branch branch, Activity[] activities, Queue<Activity> activitiesToExploreQueue)
        {
            Activity nextActivity = activitiesToExploreQueue.Dequeue();
            // Exploration stops at an activity with no successors or whose first successor is the
            // closing activity. The closing activity therefore does not enter the branch through
            // that path.
            if (nextActivity.SuccessorsIds.Length == 0 || nextActivity.SuccessorsIds[0] == this.closeAltActivity.Id)
            {
                return;
            }
            else
            {
                for (int i = 0, l = nextActivity.SuccessorsIds.Length; i < l; i++)
                {
                    Activity successor = activities[nextActivity.SuccessorsIds[i]];
                    // Skipping activities already in the branch keeps an activity reached along
                    // two paths from being queued twice.
                    if (!branch.ContainsActivity(successor))
                    {
                        activitiesToExploreQueue.Enqueue(successor);
                        branch.AddActivity(successor);
                        this.activities.Add(successor);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the furthest alternative activity in the alternative branching (if exists).
        /// </summary>
        /// <param name="activities">All activities.</param>
        protected void FindFurthestBranching(Activity[] activities)
        {
            // The furthest alternative activity is set to the default branching
            this.FurthestOpenAltActivity = this.openAltActivity;
            this.FurthestCloseAltActivity = this.closeAltActivity;
            // Each step moves outwards to the branching that encloses the current one, until none
            // is left. The closing side is stepped in the same loop, so the open and close chains
            // are taken to have the same length.
            while (this.FurthestOpenAltActivity.NearestOpenAltId != -1)                          // there exists a closer alternative branching
            {
                this.FurthestOpenAltActivity = activities[this.FurthestOpenAltActivity.NearestOpenAltId];
                this.FurthestCloseAltActivity = activities[this.FurthestCloseAltActivity.NearestCloseAltId];
            }
        }
        #endregion
    }
}
