using System;
using System.Linq;
using SchedulingWithAlternatives.ProblemHandlers;

namespace SchedulingWithAlternatives.SchedulingModels
{
    /// <summary>
    /// Class representing the time lags used in model with alternatives
    /// </summary>
    class TimeLags
    {
        #region Protected fields

        protected int[,] timeLags;

        /// <summary>
        /// Stays null until HasPositiveCycle runs and is not refreshed by later edits.
        /// </summary>
        protected int[,] propagatedTimeLags;

        protected int maxValue;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor which initializes the object with exact time lag matrix
        /// </summary>
        /// <param name="timeLags">Time lag matrix</param>
        public TimeLags(int[,] timeLags, int maxValue)
        {
            // The array is stored by reference, so writes through the indexer also change the
            // caller's matrix.
            this.timeLags = timeLags;
            this.propagatedTimeLags = null;
            this.maxValue = maxValue;
        }

        /// <summary>
        /// Constructor which initializes the time lag matrix with given
        /// size and all values equal to zero.
        /// </summary>
        /// <param name="numberOfActivities">Number of activities in the time lag matrix</param>
        public TimeLags(int numberOfActivities, int maxValue)
        {
            // Every lag starts at zero.
            this.timeLags = new int[numberOfActivities, numberOfActivities];
            this.propagatedTimeLags = null;
            this.maxValue = maxValue;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The number of activities taken into account by time lags (size of time lag matrix)
        /// </summary>
        public int NumberOfActivities { get { return timeLags.GetLength(0); } }

        /// <summary>
        /// Returns the time lag matrix
        /// </summary>
        public int[,] TimeLagsMatrix { get { return timeLags; } }

        /// <summary>
        /// Indexer method for time lags
        /// </summary>
        /// <param name="activityId1">Id of the first activity</param>
        /// <param name="activityId2">Id of the second activity which needs to happen at
        /// least timeLags[activityId1, activityId2] later than activityId1</param>
        /// <returns>Time lag from activity activityId1 to activityId2 in the time lag matrix</returns>
        public int this[int activityId1, int activityId2]
        {
            get { return timeLags[activityId1, activityId2]; }
            set { timeLags[activityId1, activityId2] = value; }
        }

        /// <summary>
        /// This method checks if a positive cycle is present in the time lag matrix
        /// </summary>
        /// <returns>True if positive cycle exists, otherwise false</returns>
        public bool HasPositiveCycle()
        {
            // Recomputed on every call from the current matrix, so edits made through the indexer
            // are taken into account. A positive diagonal entry means an activity would have to
            // start after itself, so the lags cannot all be met.
            propagatedTimeLags = AuxiliaryMethods.Floyd(this.timeLags, this.maxValue, false);

            for (int i = 0, size = timeLags.GetLength(0); i < size; i++)
            {
                if (this.propagatedTimeLags[i, i] > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// This method converts a time lag matrix into a string compliant with
        /// the instance file definition
        /// </summary>
        /// <returns>String representation of the time lag matrix</returns>
        public string ToInstanceString()
        {
            string matrixString = string.Empty;
            
            for (int i = 0; i < this.timeLags.GetLength(0); i++)
            {
                for (int j = 0; j < this.timeLags.GetLength(1); j++)
                    matrixString += this[i, j].ToString() + " ";

                // No line break is added after the last row, but each row keeps its trailing
                // space.
                if (i == this.timeLags.GetLength(0) - 1)
                    break;
                else
                    matrixString += "\r\n";
            }

            return matrixString;
        }

        /// <summary>
        /// This method creates a string representation of the time lag matrix suitable
        /// for write in Windows Console
        /// </summary>
        /// <returns>String representation of the time lag matrix for printing in console</returns>
        public string ToConsoleString()
        {
            string matrixString = string.Empty;

            for (int i = 0; i < this.timeLags.GetLength(0); i++)
            {
                for (int j = 0; j < this.timeLags.GetLength(1); j++)
                {
                    // Values near the bounds are shown as markers instead of numbers. For example,
                    // with maxValue 1000, -998 and below print "--" and 1000 and above print "++".
                    if (this[i, j] <= -maxValue + 2)
                        matrixString += "-- ";
                    else if (this[i, j] >= maxValue)
                        matrixString += "++ ";
                    else
                    {
                        matrixString += this[i, j].ToString() + " ";

                        // Values below 10 get an extra space so that columns line up. Negative
                        // single digits such as -5 are padded as well.
                        if (this[i, j] < 10)
                            matrixString += " ";
                    }
                }

                if (i == this.timeLags.GetLength(0) - 1)
                    break;
                else
                    matrixString += "\r\n";
            }

            return matrixString;
        }

        #endregion
    }
}
