/*
 * Stores changeover times between activities for each resource and checks them for the triangle
 * inequality. Each resource has a square matrix and a dictionary from activity id to matrix row,
 * both filled by AddActivitiesIdsForResource, which must run for a resource before its times are
 * read or written. Reads return 0 when changeover times are disabled, but writes and the triangle
 * check use the stored matrices regardless.
 */
using System.Collections.Generic;

namespace SchedulingWithAlternatives.SchedulingModels
{
    class ChangeoverTimes
    {
        /// <summary>
        /// One matrix per resource, empty at 0 by 0 until ids are registered.
        /// </summary>
        protected int[][,] chot;
        protected Dictionary<int, int>[] activitiesDictionary;
        protected bool useChangeoverTimes;

        public ChangeoverTimes(int numberOfResources, bool useChangeoverTimes)
        {
            this.useChangeoverTimes = useChangeoverTimes;
            this.chot = new int[numberOfResources][,];
            this.activitiesDictionary = new Dictionary<int, int>[numberOfResources];

            for (int i = 0; i < numberOfResources; i++)
            {
                this.chot[i] = new int[0, 0];
                this.activitiesDictionary[i] = new Dictionary<int, int>();
            }
        }

        public int this[int resourceIndex, int activityId1, int activityId2]
        {
            get
            {
                if (!this.useChangeoverTimes)
                {
                    return 0;
                }

                // Ids not registered for this resource throw KeyNotFoundException from the
                // dictionary lookup.
                int activityIndex1 = this.activitiesDictionary[resourceIndex][activityId1];
                int activityIndex2 = this.activitiesDictionary[resourceIndex][activityId2];
                return this.chot[resourceIndex][activityIndex1, activityIndex2];
            }

            set
            {
                int activityIndex1 = this.activitiesDictionary[resourceIndex][activityId1];
                int activityIndex2 = this.activitiesDictionary[resourceIndex][activityId2];
                this.chot[resourceIndex][activityIndex1, activityIndex2] = value;
            }
        }

        /// <summary>
        /// Replaces the resource's matrix with a zeroed n by n one and maps each id to its
        /// position; an id already registered for that resource makes Dictionary.Add throw.
        /// </summary>
        public void AddActivitiesIdsForResource(int resourceIndex, int[] activitiesIds)
        {
            if (resourceIndex < 0 || resourceIndex >= this.chot.GetLength(0))
            {
                throw new KeyNotFoundException("Changeover times for resource " + resourceIndex.ToString() + " cannot be defined!");
            }
            
            this.chot[resourceIndex] = new int[activitiesIds.Length, activitiesIds.Length];
            for (int i = 0; i < activitiesIds.Length; i++)
            {
                this.activitiesDictionary[resourceIndex].Add(activitiesIds[i], i);
            }
        }

        public bool HasTriangularInequality()
        {
            int dummy;
            return this.HasTriangularInequality(out dummy);
        }

        /// <summary>
        /// Checks resources in index order and reports the first that fails; if all pass, it
        /// returns true with -1. A resource never registered has an empty matrix and passes.
        /// </summary>
        public bool HasTriangularInequality(out int resourceIndexOfViolation)
        {
            resourceIndexOfViolation = -1;

            for (int i = 0; i < this.chot.GetLength(0); i++)
            {
                if (!this.HasTriangularInequalityForResource(i))
                {
                    resourceIndexOfViolation = i;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tests every ordered pair of distinct rows, both directions through the swapped call,
        /// against every third row.
        /// </summary>
        protected bool HasTriangularInequalityForResource(int resourceIndex)
        {
            int numberOfActivities = this.chot[resourceIndex].GetLength(0);
            for (int i = 0; i < numberOfActivities - 1; i++)
            {
                for (int j = i + 1; j < numberOfActivities; j++)
                {
                    for (int k = 0; k < numberOfActivities; k++)
                    {
                        if (i == k || j == k)
                        {
                            continue;
                        }

                        if (!this.HasTriangularInequalityForActivities(resourceIndex, i, j, k))
                        {
                            return false;
                        }

                        if (!this.HasTriangularInequalityForActivities(resourceIndex, j, i, k))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The direct changeover must not exceed the route through the intermediate: 10 from first
        /// to second against 3 + 4 = 7 via the intermediate fails.
        /// </summary>
        protected bool HasTriangularInequalityForActivities(int resourceIndex, int firstActivityIndex, int secondActivityIndex, int intermediateActivityIndex)
        {
            return this.chot[resourceIndex][firstActivityIndex, secondActivityIndex] <= this.chot[resourceIndex][firstActivityIndex, intermediateActivityIndex] + this.chot[resourceIndex][intermediateActivityIndex, secondActivityIndex];
        }
    }
}
