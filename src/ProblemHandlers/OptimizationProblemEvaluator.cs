/*
 * Computes structural measures of scheduling instances with alternative process plans and writes
 * them as a tab-separated table. EvaluateOptimizationProblem stores the problem in member fields,
 * propagates precedences, enumerates the feasible selections of alternative branches, and then
 * runs the measures. Each measure reads those fields and the properties set by earlier steps, so
 * the call order matters. Process plans come from a mixed-radix counter over all branchings; the
 * counter's rows are pruned so that nested branchings left unselected become -1, then
 * deduplicated. EvaluateInstances does this for each matching file in a directory and writes one
 * row per instance, plus an average row, to Properties.txt.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;
using SchedulingWithAlternatives.Exceptions;
using SchedulingWithAlternatives.SchedulingModels;

namespace SchedulingWithAlternatives.ProblemHandlers
{
    class OptimizationProblemEvaluator
    {
        #region Constants, delegates and member variables                          
        /// <summary>
        /// The width of every property row and of the averaged columns. It is also the largest
        /// number of branchings that EnumerateAllProcessPlans will enumerate.
        /// </summary>
        protected const int NumberOfProperties = 12;

        /// <summary>
        /// Replaced by each evaluation and read by every Calculate method, so one evaluator works
        /// on one problem at a time.
        /// </summary>
        protected OptimizationProblem optimizationProblem;

        protected int numberOfActivities;

        /// <summary>
        /// Activity count of each process plan, indexed like processPlansSelection.
        /// </summary>
        protected int[] numberOfActivitiesInProcessPlan;

        /// <summary>
        /// Lets GetEarliestStartTimes choose Math.Min or Math.Max once per activity instead of
        /// branching inside the predecessor loop.
        /// </summary>
        protected delegate int MinMaxDelegate(int firstValue, int secondValue);
        #endregion

        #region Auto-properties
        public double ResourceConstraintness { get; protected set; }

        public double AverageOrderStrength { get; protected set; }

        public double TotalOrderStrength { get; protected set; }

        public int NumberOfAlternativeBranchings { get; protected set; }

        public int NumberOfProcessPlans { get; protected set; }

        public int MinNumberOfActivitiesInProcessPlan { get; protected set; }

        public int MaxNumberOfActivitiesInProcessPlan { get; protected set; }

        public double AverageNumberOfActivitiesInProcessPlan { get; protected set; }

        public double MaximalNestedLevel { get; protected set; }

        public double AverageActivitySlack { get; protected set; }

        /// <summary>
        /// Critical path as a schedule length estimate.
        /// </summary>
        public int CriticalPathLength { get; protected set; }

        /// <summary>
        /// Resources as a schedule lengthestimate.
        /// </summary>
        public int ResourceScheduleLength { get; protected set; }

        /// <summary>
        /// Feasible, unique branch selections: one row per process plan and one column per
        /// branching, with -1 where a branching lies inside a branch that was not chosen. Empty
        /// when the problem has no branchings.
        /// </summary>
        protected int[][] processPlansSelection;
        #endregion

        #region Public methods area - helper instance used by extending classes
        public OptimizationProblemEvaluator()
        {
            
        }
        /// <summary>
        /// Evaluates optProblem by the measures defined.
        /// </summary>
        /// <param name="optProblem">An optimization problem to be evaluated.</param>
        public void EvaluateOptimizationProblem(OptimizationProblem optProblem)
        {
            optimizationProblem = optProblem;
            numberOfActivities = optimizationProblem.Activities.Length;

            // This must come before the order-strength steps, because GetOrderStrength queries
            // propagated precedences.
            optimizationProblem.Ntna.PropagatePrecedences();

            // Sets NumberOfProcessPlans and processPlansSelection, which every later plan-based
            // step reads.
            EnumerateAllProcessPlans();

            CalculateNumberOfActivitiesInProcessPlans();

            CalculateMaximalNestedLevel();

            CalculateResourceConstraintness();

            CalculateTotalOrderStrength();

            // In the single-plan case this step calls CalculateTotalOrderStrength again itself.
            CalculateAverageOrderStrength();

            CalculateAverageActivitySlack();

            CalculateScheduleLengthEstimates();
        }

        /// <summary>
        /// Evaluates a sample of data instances from the specified directory path.
        /// </summary>
        /// <param name="instancesPath">A string representing the path of the instances.</param>
        /// <param name="settings">An ISettings object that defines the parsing settings.</param>
        public void EvaluateInstances(string instancesPath, ISettings settings)
        {
            // Array.Sort uses string comparison, so rcpsp_10.txt sorts before rcpsp_2.txt. The
            // first column numbers rows by this sorted position, not by the number in the file
            // name.
            string[] fileNames = Directory.GetFiles(instancesPath, "*.txt");
            Array.Sort(fileNames);
            int numberOfFiles = fileNames.Length, numberOfInstances = 0;
            // The pattern is unanchored and tested against the full path, so any path containing
            // rcpsp_<digits>.txt is counted. This count sizes the property table before it is
            // filled.
            Regex regExp = new Regex(@"rcpsp_\d+\.txt");
            for (int i = 0; i < numberOfFiles; i++)
            {
                if (regExp.IsMatch(fileNames[i]))
                {
                    numberOfInstances++;
                }
            }

            // The header columns line up with the twelve values written by
            // GetInstancePropertiesString, in the same order.
            string output = "Instance\tTotal OS\tMean OS\t\t#branch\t\t#APP\t\tmeanPPact\tmaxLevel\t";
            output += "#res\t\tRC\t\tmeanSlack\tCP\t\tRA\r\n";

            string orderedOutput = string.Empty;
            double[][] instancesProperties = new double[numberOfInstances][];
            int instanceNumber = 0;
            string currentFileName; // without path
            OptimizationProblemHandler problemHandler;
            string instanceProperties;
            foreach (string fileName in fileNames)
            {
                currentFileName = Path.GetFileName(fileName);
                if (regExp.IsMatch(fileName))
                {
                    Console.WriteLine("Evaluating " + currentFileName);
                    settings.LoadSettings();

                    problemHandler = new OptimizationProblemHandler();
                    problemHandler.LoadInstance(fileName, settings);
                    EvaluateOptimizationProblem((OptimizationProblem)problemHandler.OptimizationProblem);
                    
                    // Fills row instanceNumber of the table and returns the same values as
                    // formatted text.
                    instanceProperties = GetInstancePropertiesString(ref instancesProperties, instanceNumber);

                    output += instanceProperties;
                    orderedOutput += instanceProperties;

                    instanceNumber++;
                }
            }
            // Averages are taken over all rows. The leading '-' in the format skips the
            // instance-number column, and the other eleven columns print with two decimals.
            double[] averageOfInstanceData = GetColumnsAverage(instancesProperties);
            output += "Average:\t" + ConvertToFormatedString(averageOfInstanceData, "-ddddddddddd");

            // File.Create overwrites any earlier Properties.txt in the same directory.
            using (FileStream outputStream = File.Create(Path.Combine(instancesPath, "Properties.txt")))
            {
                using (StreamWriter outputWriter = new StreamWriter(outputStream))
                {
                    outputWriter.WriteLine(output);
                    outputWriter.Flush();
                }
            }
        }

        /// <summary>
        /// Gets the average number of activities per process plan.
        /// </summary>
        /// <param name="optProblem">The optimization problem - an instance of RCPSP/T.</param>
        /// <returns>The average number of activities per process plan.</returns>
        public double GetAverageNumberOfActivitiesPerProcessPlan(IOptimizationProblem optProblem)
        {
            // Returns -1 when there are more branchings than NumberOfProperties, and the full
            // activity count when there is exactly one plan.
            optimizationProblem = (OptimizationProblem)optProblem;
            numberOfActivities = optimizationProblem.Activities.Length;

            EnumerateAllProcessPlans();

            CalculateNumberOfActivitiesInProcessPlans();

            return AverageNumberOfActivitiesInProcessPlan;
        }
        #endregion

        #region Protected methods area - private (literally) methods used internally in the model
        /// <summary>
        /// Gets a string representation of instance properties.
        /// </summary>
        /// <param name="instanceNumber">An int representing an instance number.</param>
        /// <returns>A string representing instance properties delimited by tab characters.</returns>
        /// <remarks>This method also fills the passed array of values with values that^
        /// correspond to instance properties.</remarks>
        protected string GetInstancePropertiesString(ref double[][] values, int instanceNumber)
        {
            // The row is allocated here, so values must already have a slot at instanceNumber; the
            // column order matches the header in EvaluateInstances.
            values[instanceNumber] = new double[OptimizationProblemEvaluator.NumberOfProperties];

            values[instanceNumber][0] = instanceNumber + 1;
            values[instanceNumber][1] = TotalOrderStrength;
            values[instanceNumber][2] = AverageOrderStrength;
            values[instanceNumber][3] = NumberOfAlternativeBranchings;
            values[instanceNumber][4] = NumberOfProcessPlans;
            values[instanceNumber][5] = AverageNumberOfActivitiesInProcessPlan;
            values[instanceNumber][6] = MaximalNestedLevel;
            values[instanceNumber][7] = optimizationProblem.Resources.Length;
            values[instanceNumber][8] = ResourceConstraintness;
            values[instanceNumber][9] = AverageActivitySlack;
            values[instanceNumber][10] = CriticalPathLength;
            values[instanceNumber][11] = ResourceScheduleLength;

            // In the format, 'i' prints a whole number and 'd' prints two decimals, so a
            // TotalOrderStrength of 0.666 shows as 0.67.
            return ConvertToFormatedString(values[instanceNumber], "iddiidiiddii") + "\r\n";
        }

        protected void EnumerateAllProcessPlans()
        {
            NumberOfAlternativeBranchings = optimizationProblem.Ntna.AllAlternativeBorders.GetLength(0);
            // When there are more than NumberOfProperties (12) branchings, enumeration is skipped.
            // -1 then marks the plan count as unknown, and the plan-based measures report -1 as
            // well.
            if (NumberOfAlternativeBranchings > OptimizationProblemEvaluator.NumberOfProperties)
            {
                NumberOfProcessPlans = -1;
                return;
            }

            int[][] allSelections = GenerateAllSelections();

            // Filter forbidden combinations where there are selected activities
            // from the same branch but incompatible activities are included.
            // (contradictoryand combinations are those activities that are as closest unclosed
            // alternatives to another activity in the same alternative).
            processPlansSelection = ReduceToFeasibleCombinations(allSelections);

            // With no branchings the selection list is empty, but one plan (all activities) still
            // exists, which is why the count is raised to at least 1.
            NumberOfProcessPlans = Math.Max(processPlansSelection.GetLength(0), 1);
            numberOfActivitiesInProcessPlan = new int[NumberOfProcessPlans];
        }

        protected void CalculateResourceConstraintness()
        {
            int[] resourceDemandSums = new int[optimizationProblem.Resources.Length];
            int[] resourceActivityNumbers = new int[optimizationProblem.Resources.Length];
            double[] individualResourceConstraintness = new double[optimizationProblem.Resources.Length];

            // initialization
            for (int i = 0; i < optimizationProblem.Resources.Length; i++)
            {
                resourceDemandSums[i] = 0;
                resourceActivityNumbers[i] = 0;
            }
            foreach (Activity currentActivity in optimizationProblem.Activities)
            {
                // Resource.Id indexes these arrays directly, so resource ids are expected to run
                // from 0 to R-1.
                resourceDemandSums[currentActivity.Resource.Id] += currentActivity.ResourceDemand;
                resourceActivityNumbers[currentActivity.Resource.Id]++;
            }

            double totalRC = 0;
            int numberOfUsedResources = 0;
            for (int i = 0; i < optimizationProblem.Resources.Length; i++)
            {
                // Resources with no activities or no capacity are left out of both the sum and the
                // divisor.
                if (resourceActivityNumbers[i] > 0 && optimizationProblem.Resources[i].Capacity > 0)
                {
                    // This is the mean demand as a fraction of capacity. Example: demands 2 and 4
                    // on a resource of capacity 4 give 6 / (2 × 4) = 0.75.
                    individualResourceConstraintness[i] = (double)resourceDemandSums[i] / (resourceActivityNumbers[i] * optimizationProblem.Resources[i].Capacity);
                    totalRC += individualResourceConstraintness[i];
                    numberOfUsedResources++;
                }
            }
            ResourceConstraintness = totalRC / numberOfUsedResources;
        }

        protected void CalculateAverageOrderStrength()
        {
            if (NumberOfProcessPlans < 0)
            {
                AverageOrderStrength = -1;
                return;
            }
            // With a single plan, the whole activity set is that plan, so the average equals the
            // total strength.
            if (NumberOfProcessPlans == 1)
            {
                CalculateTotalOrderStrength();
                AverageOrderStrength = TotalOrderStrength;
                return;
            }

            double[] allOrderStrengths = new double[NumberOfProcessPlans];
            for (int i = 0; i < NumberOfProcessPlans; i++)
            {
                // Each plan's activity set is rebuilt from its selection row, and the plan's size
                // is stored again as a side effect.
                int[] currentProcessPlan = this.GetProcessPlan(processPlansSelection[i]);
                allOrderStrengths[i] = GetOrderStrength(currentProcessPlan);
                numberOfActivitiesInProcessPlan[i] = currentProcessPlan.Length;
            }

            AverageOrderStrength = allOrderStrengths.Average();
        }

        protected void CalculateTotalOrderStrength()
        {
            // Total strength treats all activities as one graph regardless of alternatives;
            // activity ids are taken to be their array positions.
            int[] allActivities = new int[numberOfActivities];
            for (int i = 0; i < numberOfActivities; i++)
            {
                allActivities[i] = i;
            }

            TotalOrderStrength = GetOrderStrength(allActivities);
        }

        protected void CalculateNumberOfActivitiesInProcessPlans()
        {
            if (NumberOfProcessPlans < 0)
            {
                MinNumberOfActivitiesInProcessPlan = -1;
                MaxNumberOfActivitiesInProcessPlan = -1;
                AverageNumberOfActivitiesInProcessPlan = -1;
                return;
            }

            // One plan means every activity belongs to it, so minimum, maximum and average all
            // equal the activity count.
            if (NumberOfProcessPlans == 1)
            {
                numberOfActivitiesInProcessPlan = new int[] { numberOfActivities };
                MinNumberOfActivitiesInProcessPlan = numberOfActivities;
                MaxNumberOfActivitiesInProcessPlan = numberOfActivities;
                AverageNumberOfActivitiesInProcessPlan = numberOfActivities;
                return;
            }

            // two or more process plans
            numberOfActivitiesInProcessPlan = new int[NumberOfProcessPlans];
            for (int i = 0; i < NumberOfProcessPlans; i++)
            {
                // The plan's size is the number of activities left after the branches not chosen
                // are removed.
                int[] currentProcessPlan = this.GetProcessPlan(processPlansSelection[i]);
                numberOfActivitiesInProcessPlan[i] = currentProcessPlan.Length;
            }
            MaxNumberOfActivitiesInProcessPlan = numberOfActivitiesInProcessPlan.Max();
            MinNumberOfActivitiesInProcessPlan = numberOfActivitiesInProcessPlan.Min();
            AverageNumberOfActivitiesInProcessPlan = numberOfActivitiesInProcessPlan.Average();
        }

        protected void CalculateAverageActivitySlack()
        {
            int[] activitySlacks = new int[numberOfActivities];
            int[] activityReleaseTimes = new int[numberOfActivities];
            int[] activityDuedates = new int[numberOfActivities];

            //initialization
            for (int activityIndex = 0; activityIndex < numberOfActivities; activityIndex++)
            {
                Activity currentProcessedActivity = (Activity)optimizationProblem.Activities[activityIndex];
                activityReleaseTimes[activityIndex] = currentProcessedActivity.ReleaseTime;
                activityDuedates[activityIndex] = currentProcessedActivity.Duedate;
            }

            // Forward pass in index order. A release time is final only if every predecessor has a
            // lower index, so activities are expected in a topological numbering. Example: a
            // predecessor released at 0 with a time lag of 5 raises a release time of 3 to 5.
            for (int activityIndex = 0; activityIndex < numberOfActivities; activityIndex++)
            {
                Activity currentProcessedActivity = (Activity)optimizationProblem.Activities[activityIndex];

                // set release times (earliest start times)
                foreach (int predecessorId in currentProcessedActivity.PredecessorsIds)
                {
                    if (activityReleaseTimes[activityIndex] < activityReleaseTimes[predecessorId] + optimizationProblem.TimeLags[predecessorId, activityIndex])
                    {
                        activityReleaseTimes[activityIndex] = activityReleaseTimes[predecessorId] + optimizationProblem.TimeLags[predecessorId, activityIndex];
                    }
                }
            }

            // Backward pass from the last index. A due date is lowered to each successor's due
            // date minus the lag, which relies on successors having higher indices.
            for (int activityIndex = numberOfActivities - 1; activityIndex >= 0; activityIndex--)
            {
                Activity currentProcessedActivity = (Activity)optimizationProblem.Activities[activityIndex];

                // set due dates (latest finish times)
                foreach (int successorId in currentProcessedActivity.SuccessorsIds)
                {
                    if (activityDuedates[activityIndex] > activityDuedates[successorId] - optimizationProblem.TimeLags[activityIndex, successorId])
                    {
                        activityDuedates[activityIndex] = activityDuedates[successorId] - optimizationProblem.TimeLags[activityIndex, successorId];
                    }
                }

                // calculate slacks for all activities
                activitySlacks[activityIndex] = activityDuedates[activityIndex] - activityReleaseTimes[activityIndex];
            }

            // The first and last activities are left out of the average, so at least two
            // activities are needed.
            int[] filteredSlacks = new int[numberOfActivities - 2];
            for (int i = 1; i < numberOfActivities - 1; i++)
            {
                filteredSlacks[i - 1] = activitySlacks[i];
            }
            // GetAverage rounds to an int, so this property always holds a whole number.
            AverageActivitySlack = this.GetAverage(filteredSlacks);

        }

        protected int[][] GenerateAllSelections()
        {
            // All allternatives are already initialized as well as NearestOpenAltId field 
            // in Activities because SetAlternativesBranching method
            // was invoked from HandleAlternativeGraph method
            int numAllAlternativeBranchings = optimizationProblem.Ntna.AllAlternativeBorders.GetLength(0);
            if (numAllAlternativeBranchings == 0)
            {
                return new int[0][];
            }
            // The plan count is the product of the branch counts, each taken as the successor
            // count of the branching's first border activity. Example: branchings with 2 and 3
            // successors give 6 selections.
            int numberOfPlans = 1;
            for (int i = 0; i < numAllAlternativeBranchings; i++)
            {
                Activity currentAlternativeActivity = (Activity)optimizationProblem.Activities[optimizationProblem.Ntna.AllAlternativeBorders[i][0]];
                numberOfPlans *= currentAlternativeActivity.SuccessorsIds.Length;
            }
            
            List<int[]> allCombinations = new List<int[]>(numberOfPlans);
            int[] nextCombination = new int[numAllAlternativeBranchings];
            for (int i = 0; i < numAllAlternativeBranchings; i++)
            {
                nextCombination[i] = 0;
            }
            allCombinations.Add(nextCombination);

            // Each call advances the last row like an odometer. Starting from all zeros,
            // numberOfPlans - 1 steps visit every selection exactly once.
            for (int i = 0; i < numberOfPlans - 1; i++)
            {
                allCombinations.Add(this.GetNextCombination(allCombinations.Last()));
            }

            return allCombinations.ToArray();
        }

        /// <summary>
        /// Index 0 is the fastest-changing digit: it is incremented unless it is at its maximum, in
        /// which case it resets to 0 and carries into the next index. Example with limits 2 and 3:
        /// [0,0], [1,0], [0,1], [1,1], [0,2], [1,2]. From the last selection every digit carries
        /// and the result is all zeros.
        /// </summary>
        protected int[] GetNextCombination(int[] currentCombination)
        {
            int numAllAlternativeBranchings = optimizationProblem.Ntna.AllAlternativeBorders.GetLength(0);
            int[] selectedCombination = AuxiliaryMethods.CloneIntArray(currentCombination);
            int currentBranchingIndex = 0;
            while (currentBranchingIndex >= 0 && currentBranchingIndex < numAllAlternativeBranchings)
            {
                int numberOfBranches = optimizationProblem.Activities[optimizationProblem.Ntna.AllAlternativeBorders[currentBranchingIndex][0]].SuccessorsIds.Length;
                if (selectedCombination[currentBranchingIndex] == numberOfBranches - 1)
                {
                    selectedCombination[currentBranchingIndex] = 0;
                    currentBranchingIndex++;
                }
                else
                {
                    selectedCombination[currentBranchingIndex]++;
                    // Setting -1 ends the loop once a digit has been incremented without a carry.
                    currentBranchingIndex = -1;
                }
            }
            return selectedCombination;

        }

        // returns only uniqe rows
        protected int[][] ReduceToFeasibleCombinations(int[][] allCombinations)
        {
            int numAllAlternativeBranchings = optimizationProblem.Ntna.AllAlternativeBorders.GetLength(0);
            
            // Maps each branching's border activity id to its position in AllAlternativeBorders,
            // so a nested branching can find the column of the branching around it.
            Dictionary<int, int> dictionaryOfAltBorders = new Dictionary<int, int>(numAllAlternativeBranchings);
            Dictionary<int, AlternativeBranching> dictionaryOfBranchings = new Dictionary<int, AlternativeBranching>(numAllAlternativeBranchings);
            int currentAltActivityId; // local variable only in the loop
            for (int i = 0; i < numAllAlternativeBranchings; i++)
            {
                currentAltActivityId = optimizationProblem.Ntna.AllAlternativeBorders[i][0];
                dictionaryOfAltBorders.Add(currentAltActivityId, i); // i. alternative branching
                dictionaryOfBranchings.Add(i, new AlternativeBranching((Activity[])optimizationProblem.Activities, (Activity)optimizationProblem.Activities[currentAltActivityId]));
            }

            for (int i = 0; i < allCombinations.GetLength(0); i++)
            {
                // Rows are changed in place, so several rows may end up equal, hence the
                // uniqueness pass. Example: if branching 1 lies only inside branch 0 of branching
                // 0, the rows [1,0], [1,1] and [1,2] all become [1,-1], and one of them is kept.
                ReduceToFeasibleCombination(allCombinations[i], dictionaryOfAltBorders, dictionaryOfBranchings);
            }

            return GetUniqueRows(allCombinations);
        }

        protected void ReduceToFeasibleCombination(
            int[] currentCombination,
            Dictionary<int, int> dictionaryOfAltBorders,
            Dictionary<int, AlternativeBranching> dictionaryOfBranchings)
        {
            for (int i = 0; i < currentCombination.Length; i++)
            {
                int currentBranchingIndex = optimizationProblem.Ntna.AllAlternativeBorders[i][0];
                int nearestOpenAltId = optimizationProblem.Activities[currentBranchingIndex].NearestOpenAltId;
                // A negative NearestOpenAltId means the branching is not nested in any open
                // alternative, so its choice always stands.
                if (nearestOpenAltId >= 0)
                {
                    int nearestOpenAltIndex = dictionaryOfAltBorders[nearestOpenAltId];
                    // A -1 in the enclosing branching is passed down. This works in a single pass
                    // only when enclosing branchings sit at lower positions than the branchings
                    // nested in them.
                    if (currentCombination[nearestOpenAltIndex] < 0)
                    {
                        currentCombination[i] = -1;
                    }
                    else
                    {
                        AlternativeBranching currBranching = dictionaryOfBranchings[nearestOpenAltIndex];
                        Branch currBranch = currBranching.Branches[currentCombination[nearestOpenAltIndex]];
                        // The nested branching is dropped when the branch chosen for its enclosing
                        // branching does not contain its border activity.
                        if (!currBranch.ContainsActivity((Activity)optimizationProblem.Activities[currentBranchingIndex]))
                        {
                            currentCombination[i] = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts ordered pairs (i, j) of the given activities that report a propagated precedence,
        /// then divides by the n(n-1)/2 unordered pairs. Example: three activities with three such
        /// pairs give 3/3 = 1.0. A single activity counts as fully ordered, and an empty set
        /// throws.
        /// </summary>
        protected double GetOrderStrength(int[] activityIds)
        {
            int numberOfActivities = activityIds.Length;
            if (numberOfActivities == 1)
            {
                return 1.0;
            }
            if (numberOfActivities < 1)
            {
                throw new Exception("There is no graph to explore!");
            }
            int numberOfAllPairwiseIndexes = numberOfActivities * (numberOfActivities - 1) / 2;
            int numberOfPrecedences = 0;
            foreach (int i in activityIds)
            {
                foreach (int j in activityIds)
                {
                    if (optimizationProblem.Ntna.IsPropagatedPrecedence(i, j))
                    {
                        numberOfPrecedences++;
                    }
                }
            }

            return (double)numberOfPrecedences / numberOfAllPairwiseIndexes;
        }

        protected int[] GetProcessPlan(int[] alternativeSelection)
        {
            int numAllAlternativeBranchings = optimizationProblem.Ntna.AllAlternativeBorders.GetLength(0);

            Dictionary<int, AlternativeBranching> dictionaryOfBranchings = new Dictionary<int, AlternativeBranching>(numAllAlternativeBranchings);
            int curAltActivityId; // local variable only in the loop

            // The branchings are rebuilt from the activities on every call.
            for (int i = 0; i < numAllAlternativeBranchings; i++)
            {
                curAltActivityId = optimizationProblem.Ntna.AllAlternativeBorders[i][0];
                dictionaryOfBranchings.Add(i, new AlternativeBranching((Activity[])optimizationProblem.Activities, (Activity)optimizationProblem.Activities[curAltActivityId]));
            }

            // Starts from every activity and removes the activities of each branch not chosen. A
            // -1 selection matches no branch, so all branches of that branching are removed.
            HashSet<int> selectedActivitiesIndices = new HashSet<int>();
            for (int i = 0; i < optimizationProblem.Activities.Length; i++)
            {
                selectedActivitiesIndices.Add(i);
            }

            foreach (int altBranchingIndex in dictionaryOfBranchings.Keys)
            {
                AlternativeBranching currentBranching = dictionaryOfBranchings[altBranchingIndex];
                this.RemoveNotSelectedBranches(currentBranching, alternativeSelection[altBranchingIndex], selectedActivitiesIndices);
            }
            return selectedActivitiesIndices.ToArray();
        }

        protected void RemoveNotSelectedBranches(AlternativeBranching branching, int selectedBranchIndex, HashSet<int> selectedActivitiesIds)
        {
            for (int i = 0; i < branching.Branches.Length; i++)
            {
                if (i != selectedBranchIndex)
                {
                    // Activity.Id is removed from a set of positions, so ids must equal the
                    // activities' indices in Activities.
                    foreach (Activity currentActivity in branching.Branches[i].Activities)
                    {
                        selectedActivitiesIds.Remove(currentActivity.Id);
                    }
                }
            }
        }

        protected void CalculateMaximalNestedLevel()
        {
            MaximalNestedLevel = 0.0;
            foreach (Activity currentActivity in optimizationProblem.Activities)
            {
                int currentNestedLevel = 0;
                // Follows the chain of enclosing alternatives until it reaches a negative id; the
                // chain must end or this loop never finishes. Example: an activity inside
                // alternative A, which sits inside B, has depth 2.
                int nearestOpenAltId = optimizationProblem.Ntna.NearestOpenAlts[currentActivity.Id];
                while (nearestOpenAltId >= 0)
                {
                    currentNestedLevel++;
                    nearestOpenAltId = optimizationProblem.Ntna.NearestOpenAlts[nearestOpenAltId];
                }
                MaximalNestedLevel = Math.Max(MaximalNestedLevel, currentNestedLevel);
            }
        }

        /// <summary>
        /// Keeps the first occurrence of each row, in the original order. Rows are compared by
        /// value, at quadratic cost.
        /// </summary>
        protected int[][] GetUniqueRows(int[][] originalArray)
        {
            int firstLength = originalArray.GetLength(0);
            List<int[]> uniqueSelections = new List<int[]>(firstLength);
            for (int i = 0; i < firstLength; i++)
            {
                if (!IsIncluded(uniqueSelections, originalArray[i]))
                {
                    uniqueSelections.Add(originalArray[i]);
                }
            }
            return uniqueSelections.ToArray();
        }

        protected double[] GetColumnsAverage(double[][] values)
        {
            // NumberOfProperties sets the column count, so every row needs at least that many
            // entries. An empty table divides 0 by 0, which yields NaN in every column.
            int numberOfRows = values.GetLength(0), numberOfColumns = OptimizationProblemEvaluator.NumberOfProperties;
            double[] sums = new double[numberOfColumns];
            double[] averages = new double[numberOfColumns];

            for (int j = 0; j < numberOfColumns; j++)
            {
                for (int i = 0; i < numberOfRows; i++)
                {
                    sums[j] += values[i][j];
                }
                averages[j] = sums[j] / numberOfRows;
            }

            return averages;
        }

        protected int GetAverage(int[] array)
        {
            int sum = 0;
            for (int i = 0; i < array.Length; i++)
            {
                sum += array[i];
            }
            // Math.Round uses banker's rounding by default, so a mean of 2.5 gives 2 and a mean of
            // 3.5 gives 4.
            return (int)Math.Round(((double)sum) / array.Length);
        }

        protected string ConvertToFormatedString(double[] values, string format)
        {
            string buffer = string.Empty;
            for (int i = 0; i < values.Length; i++)
            {
                bool hasAdded = false;
                // Each value needs one format character. 'd' prints two decimals in the invariant
                // culture, 'i' prints a rounded whole number in the current culture, and '-'
                // prints nothing. Two tabs follow each printed value except in the last column.
                // Example: values {1, 0.5} with "id" give "1\t\t0.50".
                switch (format[i])
                {
                    case 'd':
                        buffer += values[i].ToString("0.00", CultureInfo.InvariantCulture);
                        hasAdded = true;
                        break;
                    case '-':
                        break;
                    case 'i':
                        buffer += values[i].ToString("0");
                        hasAdded = true;
                        break;
                    default:
                        throw new ArgumentException("Unsupported format character: " + format[i]);
                }
                if (hasAdded && i < values.Length - 1)
                {
                    buffer += "\t\t";
                }
            }
            return buffer;
        }

        protected bool IsIncluded(List<int[]> source, int[] newArray)
        {
            int length = newArray.Length;
            foreach (int[] array in source)
            {
                // Only arrays of the same length can match, and every element is compared.
                if (array.Length == length)
                {
                    bool isMatching = true;
                    for (int i = 0; i < length; i++)
                    {
                        if (array[i] != newArray[i])
                        {
                            isMatching = false;
                        }
                    }
                    if (isMatching)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected void CalculateScheduleLengthEstimates()
        {
            // The array holds earliest start times, so the last activity's completion adds its
            // processing time; the last index is taken as the end of the schedule.
            int[] earliestCompletionTimes = GetEarliestStartTimes();
            CriticalPathLength = earliestCompletionTimes[numberOfActivities - 1] + optimizationProblem.Activities[numberOfActivities - 1].ProcessingTime;
            ResourceScheduleLength = EstimateScheduleLengthByResources();
        }

        protected int[] GetEarliestStartTimes()
        {
            // Activities are handled in Ntna.OrderOfVertices order, so a predecessor's value is
            // ready only if it comes earlier in that order.
            int[] indexing = optimizationProblem.Ntna.OrderOfVertices;
            int[] earliestCompletionTimes = new int[numberOfActivities];

            for (int index = 0; index < numberOfActivities; index++)
            {
                int activityId = indexing[index];
                MinMaxDelegate selectTime;
                int earliestStart;
                // Activities flagged in InLabels take the earliest of their predecessors'
                // completions, starting from Int32.MaxValue; all others take the latest, starting
                // from their release time. Example: predecessors finishing at 4 and 7 give 4 under
                // Min and 7 under Max. A flagged activity with no predecessors keeps
                // Int32.MaxValue.
                if (optimizationProblem.Ntna.InLabels[activityId])
                {
                    selectTime = new MinMaxDelegate(Math.Min);
                    earliestStart = Int32.MaxValue;
                }
                else
                {
                    selectTime = new MinMaxDelegate(Math.Max);
                    earliestStart = optimizationProblem.Activities[activityId].ReleaseTime;
                }

                for (int prevIndex = 0; prevIndex < numberOfActivities; prevIndex++)
                {
                    // IsPrecedence is checked against every activity, so this pass is quadratic in
                    // the activity count.
                    if (optimizationProblem.IsPrecedence(prevIndex, activityId))
                    {
                        earliestStart = selectTime(earliestStart, earliestCompletionTimes[prevIndex] + optimizationProblem.Activities[prevIndex].ProcessingTime);
                    }
                }
                // The release time is a lower bound in both the Min and the Max case.
                earliestCompletionTimes[activityId] = Math.Max(optimizationProblem.Activities[activityId].ReleaseTime, earliestStart);
            }
            return earliestCompletionTimes;
        }

        /// <summary>
        /// Averages two bounds. The first is the largest per-resource load: processing time times
        /// demand, summed, divided by capacity and truncated. The second is the largest sum of
        /// processing times on one resource. Example: capacity 2 with activities (time 3, demand 2)
        /// and (time 4, demand 1) gives a load of 10/2 = 5 and a time sum of 7, so the estimate is
        /// (5 + 7)/2 = 6.
        /// </summary>
        protected int EstimateScheduleLengthByResources()
        {
            int maxPreemptionFreeBound = 0;
            int maxResourceAvailability = 0;
            int numberOfResources = optimizationProblem.Resources.Length;
            int[] contributionsOnResources = new int [numberOfResources];
            int[] processingTimesSumsOnResources = new int[numberOfResources];

            for (int i = 0; i < numberOfResources; i++)
            {
                contributionsOnResources[i] = 0;
                processingTimesSumsOnResources[i] = 0;
            }

            for (int i = 0; i < numberOfActivities; i++)
            {
                contributionsOnResources[optimizationProblem.Activities[i].Resource.Id] += optimizationProblem.Activities[i].ProcessingTime * optimizationProblem.Activities[i].ResourceDemand;
                processingTimesSumsOnResources[optimizationProblem.Activities[i].Resource.Id] += optimizationProblem.Activities[i].ProcessingTime;
            }
            for (int i = 0; i < numberOfResources; i++)
            {
                Resource currentResource = (Resource)optimizationProblem.Resources[i];
                int resourceLength = (int)((double)contributionsOnResources[i] / currentResource.Capacity);
                maxPreemptionFreeBound = Math.Max(maxPreemptionFreeBound, resourceLength);
                maxResourceAvailability = Math.Max(maxResourceAvailability, processingTimesSumsOnResources[i]);
            }

            // Dividing by 2.0 and casting to int truncates, so bounds of 5 and 6 give 5.
            return (int)((maxPreemptionFreeBound + maxResourceAvailability) / 2.0);
        }
        #endregion
    }
}
