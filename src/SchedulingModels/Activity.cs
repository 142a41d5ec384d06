using System;

namespace SchedulingWithAlternatives.SchedulingModels
{
    /// <summary>
    /// Represents activity in P|alt|Cmax scheduling problem.
    /// </summary>
    class Activity : IActivity, IComparable
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the SchedulingWithAlternatives.SchedulingModels.Activity
        /// </summary>
        /// <param name="id">Activity identifier.</param>
        /// <param name="name">Activity name.</param>
        /// <param name="processingTime">Processing time.</param>
        /// <param name="resource">Resource required by an activity.</param>
        /// <param name="resourceDemand">Resource demands.</param>
        /// <param name="releaseTime">Release time.</param>
        /// <param name="duedate">Duedate.</param>
        /// <param name="deadline">Deadline.</param>
        /// <param name="tardinessCost">Tardiness cost.</param>
        /// <param name="processingCost">Processing cost.</param>
        /// <param name="minValue">Minimal value of starting times (minValue &lt; 0).</param>
        internal Activity(int id, string name, int processingTime, IResource resource, int resourceDemand, int releaseTime, int duedate, int deadline, int tardinessCost, int processingCost, int minValue)
        {
            Id = id;
            Name = name;
            ProcessingTime = processingTime;
            Resource = resource;
            ResourceDemand = resourceDemand;
            ReleaseTime = releaseTime;
            Duedate = duedate;
            Deadline = deadline;
            TardinessCost = tardinessCost;
            ProcessingCost = processingCost;
            MinValue = minValue;

            // Nothing in this class ever sets Rejected to true.
            Selected = false;
            Rejected = false;
            // A new activity starts at MinValue, so it reads as not scheduled until Schedule is
            // called.
            StartTime = minValue;

            // The array holds one slot per demanded unit, and -1 marks a slot with no unit
            // assigned. A demand of zero gives an empty array, and a negative demand makes the
            // allocation throw OverflowException.
            this.AssignedResourceUnits = new int[this.ResourceDemand];
            for(int i=0; i<this.ResourceDemand; i++)
            {
                this.AssignedResourceUnits[i] = -1;
            }
        }
        
        /// <summary>
        /// Instantiates a new instance of the SchedulingWithAlternatives.SchedulingModels.Activity
        /// </summary>
        /// <param name="activity">Other activity.</param>
        /// <param name="id">Activity identifier.</param>
        internal Activity(IActivity activity, int id = -1) 
            : this(activity.Id, activity.Name, activity.ProcessingTime, activity.Resource, activity.ResourceDemand, activity.ReleaseTime, activity.Duedate, activity.Deadline, activity.TardinessCost, activity.ProcessingCost, activity.MinValue)
        {
            // The default of -1 keeps the copied id; any non-negative value replaces it.
            if (id >= 0) this.Id = id;

            this.SuccessorsIds = AuxiliaryMethods.CloneIntArray(activity.SuccessorsIds);
            this.PredecessorsIds = AuxiliaryMethods.CloneIntArray(activity.PredecessorsIds);

            // Selection, start time, rejection and unit assignment are not taken from the source,
            // so the copy starts unselected and unscheduled.
            this.NearestOpenAltId = activity.NearestOpenAltId;
            this.NearestCloseAltId = activity.NearestCloseAltId;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Activity identifier.
        /// </summary>
        public int Id { get; protected set; }

        /// <summary>
        /// Activity name.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Processing time.
        /// </summary>
        public int ProcessingTime { get; protected set; }

        /// <summary>
        /// Release time.
        /// </summary>
        public int ReleaseTime { get; protected set; }

        /// <summary>
        /// Duedate.
        /// </summary>
        public int Duedate { get; set; }

        /// <summary>
        /// Deadline.
        /// </summary>
        public int Deadline { get; protected set; }

        /// <summary>
        /// Tardiness cost.
        /// </summary>
        public int TardinessCost { get; set; }

        /// <summary>
        /// Processing cost.
        /// </summary>
        public int ProcessingCost { get; protected set; }

        /// <summary>
        /// Required resource.
        /// </summary>
        public IResource Resource { get; protected set; }

        /// <summary>
        /// Resource demands.
        /// </summary>
        public int ResourceDemand { get; protected set; }

        // Alternative branching activities

        /// <summary>
        /// Identifier of the neareset opening alternative activity
        /// </summary>
        public int NearestOpenAltId { get; set; }

        /// <summary>
        /// Identifier of the neareset closing alternative activity
        /// </summary>
        public int NearestCloseAltId { get; set; }

        // More predecessors/successors

        /// <summary>
        /// Identifiers of predecessors.
        /// </summary>
        public int[] PredecessorsIds { get; set; }

        /// <summary>
        /// Identifiers of successors.
        /// </summary>
        public int[] SuccessorsIds { get; set; }

        // Scheduling state

        /// <summary>
        /// Start time.
        /// </summary>
        public int StartTime { get; set; }

        /// <summary>
        /// Completion time.
        /// </summary>
        public int CompletionTime 
        { 
            // This is computed even when unscheduled. With MinValue -1000 and processing time 5,
            // it gives -995.
            get { return StartTime + ProcessingTime; } 
        }

        /// <summary>
        /// Indicates whether an activity is selected.
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Minimal value of start time and completion time.
        /// </summary>
        public int MinValue { get; set; }

        /// <summary>
        /// The vector of assigned resource units (which satisfies the resource demands).
        /// </summary>
        public int[] AssignedResourceUnits { get; protected set; }

        /// <summary>
        /// Determines if an activity is rejected.
        /// </summary>
        public bool Rejected { get; protected set; }

        /// <summary>
        /// Determines if an activity has been scheduled.
        /// </summary>
        public virtual bool Scheduled
        {
            // This relies on MinValue being negative. A start time of zero counts as scheduled,
            // and any start below zero counts as unscheduled.
            get { return this.StartTime >= 0; }
        }

        #endregion

        #region Public Interface Methods

        /// <summary>
        /// Returns a short string with the description of issues. This string is to be saved to an instance file.
        /// </summary>
        /// <returns>Short instance string.</returns>
        public string GetInstanceString()
        {
            string instanceString = string.Empty;
            instanceString += this.Id.ToString() + " ";
            // Every activity is written as having exactly one mode. For id 3, resource 1, demand
            // 2, p 5, r 0, due date 10, deadline 20 and cost 4, this yields "3 1 1 2 5 0 10 20 4 "
            // with a trailing space.
            instanceString += "1 ";                                 // Number of modes
            instanceString += this.Resource.Id.ToString() + " ";     
            instanceString += this.ResourceDemand.ToString() + " ";
            instanceString += this.ProcessingTime.ToString() + " ";
            instanceString += this.ReleaseTime.ToString() + " ";
            instanceString += this.Duedate.ToString() + " ";
            instanceString += this.Deadline.ToString() + " ";
            instanceString += this.TardinessCost.ToString() + " ";
            return instanceString;
        }

        /// <summary>
        /// Returns an old string with the description of issues. This string is to be saved to an instance file.
        /// </summary>
        /// <returns>Old instance string.</returns>
        public string GetInstanceStringOld()
        {
            string instanceString = string.Empty;
            // The older layout starts with the name, includes the processing cost, omits the
            // deadline and mode count, and has no trailing space.
            instanceString += this.Name + " ";
            instanceString += this.ProcessingTime.ToString() + " ";
            instanceString += this.ReleaseTime.ToString() + " ";
            instanceString += this.Duedate.ToString() + " ";
            instanceString += this.ProcessingCost.ToString() + " ";
            instanceString += this.TardinessCost.ToString() + " ";
            instanceString += this.Resource.Id.ToString() + " ";
            instanceString += this.ResourceDemand.ToString();
            return instanceString;
        }

        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            string elementString = "id:" + this.Id.ToString() + ";";
            elementString += " p:" + this.ProcessingTime.ToString() + ";";
            elementString += " r:" + this.ReleaseTime.ToString() + ";";
            elementString += " d:" + this.Duedate.ToString() + ";";
            elementString += " res:" + this.Resource.Id.ToString() + ";";
            elementString += " dem:" + this.ResourceDemand.ToString() + ";";
            elementString += " sel:" + this.Selected.ToString() + ";";
            elementString += " rej:" + this.Rejected.ToString() + ";";

            // Dashes are shown instead of the negative MinValue placeholder.
            if (this.Scheduled)
            {
                elementString += " s:" + this.StartTime.ToString() + ";";
                elementString += " c:" + this.CompletionTime.ToString() + ";";
            }
            else
            {
                elementString += " s:-;";
                elementString += " c:-;";
            }
            return elementString;
        }

        /// <summary>
        /// CompareTo method according to activities' ids.
        /// </summary>
        /// <param name="otherActivity">Other activity.</param>
        /// <returns>Value indicating order.</returns>
        public int CompareTo(object otherActivity)
        {
            // Orders by Id ascending. A null argument throws NullReferenceException, and a
            // non-Activity argument throws InvalidCastException.
            return this.Id - ((Activity)otherActivity).Id;
        }
        
        /// <summary>
        /// Schedules an activity.
        /// </summary>
        /// <param name="startTime">Start time.</param>
        /// <param name="assignedResourceUnits">The vector of assigned resource units (which satisfies the resource demands).</param>
        public void Schedule(int startTime, int[] assignedResourceUnits)
        {
            this.Selected = true;
            this.StartTime = startTime;
            // Unschedule later writes ResourceDemand entries into this array, so the array passed
            // here must hold at least that many.
            this.AssignedResourceUnits = AuxiliaryMethods.CloneIntArray(assignedResourceUnits);
        }

        /// <summary>
        /// Removes activity from a schedule and deselects it.
        /// </summary>
        public virtual void Unschedule()
        {
            // A call to Unschedule() with no arguments binds to this virtual overload, not the
            // optional-parameter one, so overrides take effect.
            Unschedule(true);
        }

        /// <summary>
        /// Removes activity from a schedule.
        /// </summary>
        /// <param name="setSelectedToFalse">Indicates if selected property should be set to false.</param>
        public void Unschedule(bool setSelectedToFalse = true)
        {
            // Passing false sets Selected to true even if it was false before; it does not keep
            // the previous value.
            Selected = !setSelectedToFalse;
            StartTime = MinValue;
            for (int i = 0; i < this.ResourceDemand; i++)
            {
                this.AssignedResourceUnits[i] = -1;
            }
        }

        /// <summary>
        /// Set release time to maximum.
        /// </summary>
        /// <param name="releaseTime">The new release time.</param>
        public void SetReleaseTime(int releaseTime)
        {
            // The release time is only ever raised. With release 5, passing 3 keeps 5 and passing
            // 8 sets 8.
            if (this.ReleaseTime < releaseTime)
            {
                this.ReleaseTime = releaseTime;
            }
        }
        #endregion
    }
}
