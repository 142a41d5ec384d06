/*
 * Keeps a branch's activities as a set with no repeats and hands them out as an array snapshot,
 * built lazily on read and discarded after each addition.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SchedulingWithAlternatives.SchedulingModels
{
    class Branch
    {
        protected HashSet<Activity> activities;
        protected Activity[] arrayOfActivities;

        public Branch()
        {
            this.activities = new HashSet<Activity>();
            this.arrayOfActivities = null;
        }

        public Activity[] Activities
        {
            get
            {
                if (this.arrayOfActivities == null)
                {
                    // Built only on the first read after a change; callers share this same array
                    // until the next AddActivity.
                    this.arrayOfActivities = this.activities.ToArray<Activity>();
                }

                return this.arrayOfActivities;
            }
        }

        public void AddActivity(Activity activity)
        {
            this.activities.Add(activity);
            // Drops the cached array so the next read of Activities includes the new activity.
            this.arrayOfActivities = null;
        }

        public bool ContainsActivity(Activity activity)
        {
            return this.activities.Contains(activity);
        }

        public int GetNumberOfScheduledActivities()
        {
            int result = 0;
            for (int i = 0; i < this.activities.Count; i++)
            {
                // Reads through Activities so the cached array is reused; its length equals the
                // set's Count.
                if (this.Activities[i].Scheduled)
                {
                    result++;
                }
            }
            return result;
        }
    }
}
