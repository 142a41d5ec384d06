/*
 * Builds random scheduling instances and writes each to a text file: resources, a precedence
 * network of sequences, parallel and alternative branchings, activities with time windows and
 * costs, changeover times and time lags. GenerateInstances loops over instance numbers, uses each
 * number as the seed for GenerateOneInstance, and saves each result through
 * OptimizationProblemHandler. It can then run OptimizationProblemEvaluator on the output folder.
 * GenerateOneInstance fills the shared optimizationProblem field step by step: resources first,
 * then the network over a random permutation of activity ids, then activities whose windows depend
 * on that network and the resources, then changeover times per resource, and last the time lags.
 * Every step draws from one generator, so reordering steps or draws changes what a given seed
 * produces.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using SchedulingWithAlternatives.SchedulingModels;

namespace SchedulingWithAlternatives.ProblemHandlers
{
    /// <summary>
    /// Holds per-instance state in protected fields that each GenerateOneInstance call overwrites,
    /// so one object holds one instance at a time; GetOptimizationProblem and SaveInstance work on
    /// the latest one.
    /// </summary>
    internal class OptimizationProblemGenerator
    {
        /// <summary>
        /// Settings of the instance being built, assigned at the start of GenerateOneInstance and
        /// read through the protected properties below.
        /// </summary>
        protected GeneratorSettingsRcpsp settings;

        /// <summary>
        /// Instance under construction; null until the first GenerateOneInstance call. Helpers cast
        /// it to OptimizationProblem to reach Ntna and RemovePrecedence.
        /// </summary>
        protected IOptimizationProblem optimizationProblem;

        /// <summary>
        /// Drawn between NumberOfResourcesMin and NumberOfResourcesMax; resource ids run from 0 to
        /// this count minus one.
        /// </summary>
        protected int numberOfGeneratedResources;
        /// <summary>
        /// Capacity of each generated resource, indexed by resource id, filled by
        /// GenerateResources.
        /// </summary>
        protected int[] resourceCapacities;

        /// <summary>
        /// Created anew from the seed on every GenerateOneInstance call, so draws never carry over
        /// from a previous instance.
        /// </summary>
        protected RandomGenerator randomGenerator;
        
        
        /// <summary>
        /// Leaving the problem null makes GetOptimizationProblem throw until an instance has been
        /// generated.
        /// </summary>
        public OptimizationProblemGenerator()
        {
            optimizationProblem = null;
        }

        /// <summary>
        /// This and the properties below read settings, which stays null until GenerateOneInstance
        /// has run, so reading any of them earlier throws a NullReferenceException.
        /// </summary>
        public bool UseGeneralTimeLags
        {
            get { return settings.UseGeneralTimeLags; }
        }

        public bool UseUnaryResources
        {
            get { return settings.UseUnaryResources; }
        }

        public bool UseChangeoverTimes
        {
            get { return settings.UseChangeoverTimes; }
        }

        protected int NumberOfActivities
        {
            get { return settings.NumberOfActivities; }
        }

        protected int NumberOfResourcesMin
        {
            get { return settings.NumberOfResourcesMin; }
        }

        protected int NumberOfResourcesMax
        {
            get { return settings.NumberOfResourcesMax; }
        }

        protected int CapacityMin
        {
            get { return settings.CapacityMin; }
        }

        protected int CapacityMax
        {
            get { return settings.CapacityMax; }
        }


        protected int ProcessingTimeMin
        {
            get { return settings.ProcessingTimeMin; }
        }

        protected int ProcessingTimeMax
        {
            get { return settings.ProcessingTimeMax; }
        }

        protected double ReleaseTimeFactor
        {
            get { return settings.ReleaseTimeFactor; }
        }

        protected double DuedateFactor
        {
            get { return settings.DuedateFactor; }
        }

        protected double DeadlineFactor
        {
            get { return settings.DeadlineFactor; }
        }

        protected int DemandMin
        {
            get { return settings.DemandMin; }
        }

        protected int DemandMax
        {
            get { return settings.DemandMax; }
        }

        protected int TardinessCostLow
        {
            get { return settings.TardinessCostLow; }
        }

        protected int TardinessCostMiddle
        {
            get { return settings.TardinessCostMiddle; }
        }

        protected int TardinessCostHigh
        {
            get { return settings.TardinessCostHigh; }
        }

        protected int ProcessingCostMin
        {
            get { return settings.ProcessingCostMin; }
        }

        protected int ProcessingCostMax
        {
            get { return settings.ProcessingCostMax; }
        }


        protected int ParallelBranchesMin
        {
            get { return settings.ParallelBranchesMin; }
        }

        protected int ParallelBranchesMax
        {
            get { return settings.ParallelBranchesMax; }
        }

        protected int AlternativeBranchesMin
        {
            get { return settings.AlternativeBranchesMin; }
        }

        protected int AlternativeBranchesMax
        {
            get { return settings.AlternativeBranchesMax; }
        }

        protected int SequenceRatio
        {
            get { return settings.SequenceRatio; }
        }

        protected int AlternativeRatio
        {
            get { return settings.AlternativeRatio; }
        }


        protected int PositiveTimeLagsRatio
        {
            get { return settings.PositiveTimeLagsRatio; }
        }

        protected int NegativeTimeLagsRatio
        {
            get { return settings.NegativeTimeLagsRatio; }
        }

        protected int PositiveTimeLagMin
        {
            get { return settings.PositiveTimeLagMin; }
        }

        protected int PositiveTimeLagMax
        {
            get { return settings.PositiveTimeLagMax; }
        }

        protected int NegativeTimeLagMin
        {
            get { return settings.NegativeTimeLagMin; }
        }

        protected int NegativeTimeLagMax
        {
            get { return settings.NegativeTimeLagMax; }
        }


        protected int ChangeoverMin
        {
            get { return settings.ChangeoverMin; }
        }

        protected int ChangeoverMax
        {
            get { return settings.ChangeoverMax; }
        }
        
        /// <summary>
        /// Lets GetEarliestStartTimes bind Math.Min or Math.Max per node and then call either one
        /// the same way.
        /// </summary>
        protected delegate int MinMaxDelegate(int firstValue, int secondValue);

        /// <summary>
        /// Never reports two ints as equal: it returns 1 when the first is greater or equal and -1
        /// otherwise. GetRandomOrder relies on this so that its SortedDictionary keeps duplicate
        /// random keys instead of throwing on Add.
        /// </summary>
        protected class IntComparer : IComparer<int>
        {
            /// <summary>
            /// Unboxes both arguments and forwards them; a non-int argument makes the cast throw.
            /// </summary>
            public int Compare(Object firstNumber, Object secondNumber)
            {
                return Compare((int)firstNumber, (int)secondNumber); 
            }

            public int Compare(int firstNumber, int secondNumber)
            {
                if (firstNumber >= secondNumber)
                    return 1;
                return -1;
            }
        }


        /// <summary>
        /// The step order is required. Resources must exist before activities look them up, and the
        /// network must exist before activity time windows are computed from it. Activities must
        /// exist before changeover times group them by resource. Time lags come last, along the
        /// finished precedence edges.
        /// </summary>
        public void GenerateOneInstance(int seed, GeneratorSettingsRcpsp settings)
        {
            this.settings = settings;

            randomGenerator = new RandomGenerator(seed);
         
            //Resources
            numberOfGeneratedResources = randomGenerator.GetRandom(NumberOfResourcesMin, NumberOfResourcesMax);

            // The settings' MaxValue is also the start value for the minimum search over
            // alternative predecessors in GetEarliestStartTimes.
            optimizationProblem = new OptimizationProblem(NumberOfActivities, numberOfGeneratedResources, UseChangeoverTimes,
                this.settings.MinValue, this.settings.MaxValue);
           

            GenerateResources();

            GenerateNTNA();

            // Reads Ntna.OrderOfVertices, so it must run after GenerateNTNA has ordered the
            // network.
            GenerateActivities();

            GenerateChot();

            optimizationProblem.AssignAllAdditionalParameters();     

            // Runs after AssignAllAdditionalParameters; pair selection for extra lags checks each
            // activity's SuccessorsIds.
            GenerateTimeLags();
        }

        /// <summary>
        /// Instances are numbered from 1 and each number is also its seed, so instance i of a batch
        /// is generated from seed i.
        /// </summary>
        public void GenerateInstances(string saveFilesPath, bool evaluateInstances, GeneratorSettingsRcpsp settings)
        {
            // Padding width is the digit count of the total; for example, 250 instances give width
            // 3, so instance 7 is named rcpsp_007 and the names sort numerically.
            int size = settings.NumberOfInstances.ToString().Length;

            for (int i = 1; i <= settings.NumberOfInstances; i++)
            {
                String instanceName = "rcpsp_" + ConvertNumberToString(i, size);
                System.Console.WriteLine("Generating instance: " + instanceName);

                GenerateOneInstance(i, settings);
               
               
                // Plain concatenation, so saveFilesPath needs a trailing directory separator for
                // the files to land inside that folder.
                string savePath = saveFilesPath + instanceName + ".txt";
                this.SaveInstance(savePath);
                
            }

            // Evaluation runs once, after every file is written, and works from the saved folder
            // rather than from memory.
            if (evaluateInstances)
            {
                OptimizationProblemEvaluator optimizationProblemEvaluator = new OptimizationProblemEvaluator();
                optimizationProblemEvaluator.EvaluateInstances(saveFilesPath, settings);
            }
        }

        public IOptimizationProblem GetOptimizationProblem()
        {
            if (optimizationProblem == null)
            {
                throw new ApplicationException("Optimization problem is not generated!");
            }

            return optimizationProblem;
        }

        /// <summary>
        /// Writes the latest generated instance together with the settings it was generated with.
        /// </summary>
        public void SaveInstance(string filePath)
        {
            OptimizationProblemHandler optimizationProblemHandler = new OptimizationProblemHandler();
            optimizationProblemHandler.SaveInstance(filePath, optimizationProblem, settings);
        }



        /// <summary>
        /// Gives resource i the id i and a capacity drawn between CapacityMin and CapacityMax. The
        /// same capacity is also recorded in resourceCapacities.
        /// </summary>
        protected void GenerateResources()
        {
            resourceCapacities = new int[this.numberOfGeneratedResources];
           
            for (int i = 0; i < this.numberOfGeneratedResources; i++)
            {
                //Random capacity
                int capacity = randomGenerator.GetRandom(CapacityMin, CapacityMax);
                Resource resource = new Resource(i, capacity);

                optimizationProblem.AddResource(resource);

                resourceCapacities[i] = capacity;
            }
        }

        /// <summary>
        /// Builds the precedence network. It draws a branching type per growth step and a random
        /// permutation of activity ids, then grows the network. Finally Ntna derives its topology
        /// and assigns the alternative branchings.
        /// </summary>
        protected void GenerateNTNA()
        {
            // Entry k of branchingTypes decides how the network grows at step k; activityOrder
            // maps positions in the growth order to activity ids.
            int[] branchingTypes = GetBranchingTypes(NumberOfActivities);
            int[] activityOrder = GetRandomOrder(NumberOfActivities);

            GenerateNTNAstructure(activityOrder, branchingTypes);

            ((OptimizationProblem)optimizationProblem).Ntna.FindTopology();
            ((OptimizationProblem)optimizationProblem).Ntna.AssignAlternativeBranchings();          
        }

        /// <summary>
        /// Draws per-activity processing times, resource indices, demands and processing costs,
        /// then derives time windows and tardiness costs. Activity i is built from entry i of every
        /// array.
        /// </summary>
        protected void GenerateActivities()
        {
            int[] activityProcessingTimes = randomGenerator.GetRandomArray(ProcessingTimeMin, ProcessingTimeMax, NumberOfActivities);
            int[] releaseTimes = new int[NumberOfActivities];
            int[] duedates = new int[NumberOfActivities];
            int[] deadlines = new int[NumberOfActivities];

            // Resource index per activity, drawn between 0 and the resource count minus one; it
            // doubles as the resource id because ids equal creation indices.
            int[] resourceType = randomGenerator.GetRandomArray(0, this.numberOfGeneratedResources - 1, NumberOfActivities);

            int[] resourceDemand = randomGenerator.GetRandomArray(DemandMin, DemandMax, NumberOfActivities);

            int[] tardinessCosts = new int[NumberOfActivities];

            int[] processingCosts = randomGenerator.GetRandomArray(ProcessingCostMin, ProcessingCostMax, NumberOfActivities);

            // The three window arrays are replaced by the callee rather than filled in place. The
            // all-zero release times passed in here make the first earliest-start pass depend only
            // on precedences.
            AssignTemporalConstraints(ref releaseTimes, ref duedates, ref deadlines, activityProcessingTimes, resourceType, resourceDemand);
            AssignTardinessCosts(ref tardinessCosts);
      
      
            for (int i = 0; i < NumberOfActivities; i++)
            {
                int processingTime = activityProcessingTimes[i];
                int releaseTime = releaseTimes[i];
                int duedate = duedates[i];
                int deadline = deadlines[i];
                int tardinessCost = tardinessCosts[i];
                int processingCost = processingCosts[i];

                if (resourceType[i] < 0)
                    throw new ApplicationException("Random resources not generated properly!");

                Resource resourceToAdd = GetResource(resourceType[i]);
                // Guards against a resource id outside the configured maximum count.
                if (resourceToAdd.Id >= NumberOfResourcesMax)
                    throw new ApplicationException("Wrong resource Id!");
                int demand = resourceDemand[i];

                // Scales an oversized demand in proportion to DemandMax. Example: demand 8,
                // DemandMax 10 and capacity 5 give ceil(0.8 × 5) = 4.
                if (demand > resourceToAdd.Capacity)
                {
                    demand = (int)Math.Ceiling(((double)demand / DemandMax) * resourceToAdd.Capacity);
                }
                      

                
                // Each activity's id equals its index, and its name is that index as text, which
                // matches the ids used in the precedence network.
                Activity activity = new Activity(i, i.ToString(), processingTime, resourceToAdd, demand, releaseTime, duedate, deadline,
                    tardinessCost, processingCost, this.settings.MinValue);
                optimizationProblem.AddActivity(activity);
            }
        }
        
        /// <summary>
        /// For each resource, registers the ids of its activities and gives every ordered pair of
        /// distinct activities on it a changeover time. Both directions of a pair get separate
        /// draws, so the times need not be symmetric.
        /// </summary>
        protected void GenerateChot()
        {
            int index = 0;
            // N × N values always suffice: the pairs on all resources together number at most
            // N(N−1)/2, and each pair uses two values.
            int[] times = randomGenerator.GetRandomArray(ChangeoverMin, ChangeoverMax, NumberOfActivities * NumberOfActivities);

            for (int i = 0; i < numberOfGeneratedResources; i++)
            {
                List<Activity> activitiesToResources = GetActivitiesOnResource(i);

                int[] currentIds = new int[activitiesToResources.Count];

                for (int j = 0; j < activitiesToResources.Count; j++)
                {
                    currentIds[j] = activitiesToResources[j].Id;
                }

                optimizationProblem.ChangeoverTimes.AddActivitiesIdsForResource(i, currentIds);


                // Example: three activities on a resource form three pairs and consume six values,
                // and the index keeps running into the next resource.
                for (int j = 0; j < activitiesToResources.Count; j++)
                {
                    for (int k = j + 1; k < activitiesToResources.Count; k++)
                    {
                        optimizationProblem.ChangeoverTimes[i, currentIds[j], currentIds[k]] = times[index];
                        index++;

                        optimizationProblem.ChangeoverTimes[i, currentIds[k], currentIds[j]] = times[index];
                        index++;
                    }
                }  
            }   
        }

        /// <summary>
        /// Adds a positive lag to every precedence edge, then adds extra lags between random
        /// activity pairs.
        /// </summary>
        protected void GenerateTimeLags()
        {
            int maximalNumberOfEdges = NumberOfActivities * NumberOfActivities;
            int[] positiveTimeLagsRand = randomGenerator.GetRandomArray(PositiveTimeLagMin, PositiveTimeLagMax, maximalNumberOfEdges);
            int timeLagsCounter = 0;
       
            for (int i = 0; i < NumberOfActivities; i++)
            {
                for (int j = 0; j < NumberOfActivities; j++)
                {
                    // Edges are visited in row-major order of (i, j), each taking the next value.
                    // The counter is handed on so that extra positive lags continue from the first
                    // unused value.
                    if (optimizationProblem.IsPrecedence(i, j) && i != j)
                    {
                        optimizationProblem.AddTimeLag(i, j, positiveTimeLagsRand[timeLagsCounter++]);
                    }
                }
            }

           
            GenerateAdditionalTimeLags(maximalNumberOfEdges, timeLagsCounter, positiveTimeLagsRand);
        }

        /// <summary>
        /// Adds extra positive and negative time lags whose counts are percentages of the activity
        /// count. Each lag uses the next two entries of one shared array of random activity ids.
        /// </summary>
        protected void GenerateAdditionalTimeLags(int maximalNumberOfEdges, int timeLagsCounter, int[] positiveTimeLagsRand)
        {
            
            int positiveTimeLagsCounter = 0;
            int negativeTimeLagsCounter = 0;

            int[] negativeTimeLagsRand = randomGenerator.GetRandomArray(NegativeTimeLagMin, NegativeTimeLagMax, maximalNumberOfEdges);

            // Example: a ratio of 10 with 30 activities gives round(3.0) = 3 extra lags.
            int numberOfAdditionalPositiveTimeLags = (int)Math.Round((PositiveTimeLagsRatio * NumberOfActivities) / 100.0);
            int numberOfAdditionalNegativeTimeLags = (int)Math.Round((NegativeTimeLagsRatio * NumberOfActivities) / 100.0);

            // Two ids per extra lag; activitiesIdsCounter moves through this array by two for the
            // positive lags first, then for the negative ones.
            int[] randomActivitiesIds = randomGenerator.GetRandomArray(0, (NumberOfActivities - 1), (2 * (numberOfAdditionalNegativeTimeLags + numberOfAdditionalPositiveTimeLags)));
            int activitiesIdsCounter = 0;

            for (; positiveTimeLagsCounter < numberOfAdditionalPositiveTimeLags; positiveTimeLagsCounter++)
            {              
                int[] pairId = GetRandomPairOfActivities(randomActivitiesIds, activitiesIdsCounter, true);

                activitiesIdsCounter = activitiesIdsCounter + 2;
                optimizationProblem.AddTimeLag(pairId[0], pairId[1], positiveTimeLagsRand[timeLagsCounter + positiveTimeLagsCounter]);
            }     
            // Negative lag values come from their own array, starting at index 0.
            for (; negativeTimeLagsCounter < numberOfAdditionalNegativeTimeLags; negativeTimeLagsCounter++)
            {      
                int[] pairId = GetRandomPairOfActivities(randomActivitiesIds, activitiesIdsCounter, false);

                activitiesIdsCounter = activitiesIdsCounter + 2;
                optimizationProblem.AddTimeLag(pairId[0], pairId[1], negativeTimeLagsRand[negativeTimeLagsCounter]);
            }        
        }

        /// <summary>
        /// Grows the network by repeatedly expanding an existing node. Each expansion adds one
        /// sequence node, or a set of parallel or alternative branches plus a join node. It stops
        /// once every activity has been placed.
        /// </summary>
        protected void GenerateNTNAstructure(int[] activityOrder, int[] branchType)
        {
            // One draw per growth step, used to pick which already-placed node gets expanded.
            int[] replaceActivityProbabilityRand = randomGenerator.GetRandomArray(1, NumberOfActivities, NumberOfActivities);

            // Positions below numberOfAddedActivities in activityOrder are already in the network;
            // the next new node comes from that position.
            int numberOfAddedActivities = 1;
            int firstActivityId = activityOrder[0];

            while (numberOfAddedActivities < NumberOfActivities)
            {
                int nextActivityId = numberOfAddedActivities;
                int activitiesToAdd = GetNumberOfActivitiesToAdd(branchType[numberOfAddedActivities - 1]);
                // Maps the draw onto the placed positions 0 to added−1. Example: N = 10, 4 placed
                // and a draw of 7 give floor(2.8) = 2. A draw of 10 gives 4, which the next check
                // lowers to 3.
                int activityToReplace = (int)Math.Floor(1.0 * numberOfAddedActivities / NumberOfActivities * replaceActivityProbabilityRand[numberOfAddedActivities]);

                if (activityToReplace == numberOfAddedActivities)
                    activityToReplace--;

                // A branching needs toAdd branch nodes plus a join node. If that would exceed the
                // activity count, or only one node was drawn, a single sequence node is added
                // instead. Example: N = 10 with 7 placed and 3 branches would need 11 positions,
                // so one sequence node is added.
                if ((numberOfAddedActivities + activitiesToAdd + 1) > NumberOfActivities || activitiesToAdd == 1)
                {
                    AddSequence(1, activityOrder, activityToReplace, nextActivityId);
                    numberOfAddedActivities++;
                }
                else
                {
                    GenerateNewNestedPart(branchType[numberOfAddedActivities - 1], activitiesToAdd, activityOrder, activityToReplace, nextActivityId, ref numberOfAddedActivities);
                    firstActivityId = activityOrder[numberOfAddedActivities - 1];
                }
            }

            ((OptimizationProblem)optimizationProblem).Ntna.OrderTopologically();
            
            // Checked after topological ordering; any mismatch between placed and required
            // activities aborts the instance.
            if (numberOfAddedActivities > NumberOfActivities)
                throw new ApplicationException("Too many activities generated!");

            if (numberOfAddedActivities < NumberOfActivities)
                throw new ApplicationException("Not enough activities generated!");
        }

        /// <summary>
        /// Maps branching type 0 to a parallel width, 1 to an alternative width and 2 to a single
        /// node, with widths drawn between the configured bounds.
        /// </summary>
        protected int GetNumberOfActivitiesToAdd(int branchType)
        {
            switch (branchType)
            {
                case 0:
                    return randomGenerator.GetRandom(ParallelBranchesMin, ParallelBranchesMax);
                case 1:
                    return randomGenerator.GetRandom(AlternativeBranchesMin, AlternativeBranchesMax);
                case 2:
                    return 1;
                default:
                    throw new ApplicationException("Branching type is not valid!");
            }                 
        }

        /// <summary>
        /// Adds a branching, advancing the placed count by the branches plus the join node, or
        /// advances it by one for a sequence.
        /// </summary>
        protected void GenerateNewNestedPart(int branchType, int numberOfActivitiesToAdd, int[] activityOrder, int activityToReplace, int addFromIndex, ref int numberOfAddedActivities)
        {
            switch (branchType)
            {
                case 0:
                    //Paralel branching

                    AddParBranching(numberOfActivitiesToAdd, activityOrder, activityToReplace, addFromIndex);
                    numberOfAddedActivities += (numberOfActivitiesToAdd + 1);
                    break;
                case 1:
                    //Alt branching

                    AddAltBranching(numberOfActivitiesToAdd, activityOrder, activityToReplace, addFromIndex);
                    numberOfAddedActivities += (numberOfActivitiesToAdd + 1);
                    break;
                case 2:
                    //Sequence

                    AddSequence(1, activityOrder, activityToReplace, addFromIndex);
                    numberOfAddedActivities += 1;
                    break;
            }    
        }

        /// <summary>
        /// Inserts new nodes directly after the expanded node. The last new node takes over the
        /// expanded node's outgoing edges, so the new nodes sit between it and its former
        /// successors.
        /// </summary>
        protected void AddSequence(int toAdd, int[] activityOrder, int activityToReplace, int addFrom)
        {
            //Active activity to replace is the node

            //Order of activity1, new activity1, new activity2, ..., activity 2

            for (int i = 0; i < NumberOfActivities; i++)
            {
                // Outgoing edges are moved before the edge to the new node is added; otherwise
                // this loop would move that edge too and point the new node at itself.
                if (optimizationProblem.IsPrecedence(activityOrder[activityToReplace], activityOrder[i]))
                {
                    ((OptimizationProblem)optimizationProblem).RemovePrecedence(activityOrder[activityToReplace], activityOrder[i]);
                    optimizationProblem.AddPrecedence(activityOrder[addFrom + toAdd - 1], activityOrder[i]);
                }
            }

            // Labels are saved before SetLabels overwrites the expanded node's labels below.
            bool isSink = optimizationProblem.OutLabels[activityOrder[activityToReplace]];
            bool isSource = optimizationProblem.InLabels[activityOrder[activityToReplace]];

            optimizationProblem.AddPrecedence(activityOrder[activityToReplace], activityOrder[addFrom]);

            int currentIndex = addFrom;

            // Chains the new nodes in order; with toAdd = 1, as both shown callers pass, it does
            // not run.
            for (int i = addFrom; i < addFrom + toAdd - 1; i++)
            {
                optimizationProblem.AddPrecedence(activityOrder[currentIndex], activityOrder[currentIndex + 1]);
                optimizationProblem.SetLabels(activityOrder[currentIndex], false, false);

                currentIndex++;
            }

            // The expanded node keeps its in-label and loses its out-label. The tail of the new
            // chain inherits that out-label, because it now owns the outgoing edges.
            optimizationProblem.SetLabels(activityOrder[activityToReplace], isSource, false);
            optimizationProblem.SetLabels(activityOrder[addFrom + toAdd - 1], false, isSink);
        }

        /// <summary>
        /// Replaces a node X's outgoing edges with X → each of toAdd branch nodes → join node, and
        /// the join takes over X's former successors. Example: toAdd 3 and addFrom 5 link X to
        /// positions 5, 6 and 7, which all lead to position 8.
        /// </summary>
        protected void AddParBranching(int toAdd, int[] activityOrder, int activityToReplace, int addFrom)
        {
            for (int i = 0; i < NumberOfActivities; i++)
            {
                if (optimizationProblem.IsPrecedence(activityOrder[activityToReplace], activityOrder[i]))
                {
                    ((OptimizationProblem)optimizationProblem).RemovePrecedence(activityOrder[activityToReplace], activityOrder[i]);
                    optimizationProblem.AddPrecedence(activityOrder[addFrom + toAdd], activityOrder[i]);
                }
            }

            bool isSink = optimizationProblem.OutLabels[activityOrder[activityToReplace]];
            bool isSource = optimizationProblem.InLabels[activityOrder[activityToReplace]];

            for (int i = addFrom; i < addFrom + toAdd; i++)
            {
                optimizationProblem.AddPrecedence(activityOrder[activityToReplace], activityOrder[i]);
                optimizationProblem.AddPrecedence(activityOrder[i], activityOrder[addFrom + toAdd]);
              
                optimizationProblem.SetLabels(activityOrder[i], false, false);
            }

            // As in AddSequence, X keeps its in-label, and its old out-label moves to the join
            // node.
            optimizationProblem.SetLabels(activityOrder[activityToReplace], isSource, false);
            optimizationProblem.SetLabels(activityOrder[addFrom + toAdd], false, isSink);
        }

        /// <summary>
        /// Same wiring as AddParBranching, but X gets a true out-label and the join a true
        /// in-label. GetEarliestStartTimes then lets such a join start after its earliest
        /// predecessor instead of its latest.
        /// </summary>
        protected void AddAltBranching(int toAdd, int[] activityOrder, int activityToReplace, int addFrom)
        {
            for (int i = 0; i < NumberOfActivities; i++)
            {
                if (optimizationProblem.IsPrecedence(activityOrder[activityToReplace], activityOrder[i]))
                {
                    ((OptimizationProblem)optimizationProblem).RemovePrecedence(activityOrder[activityToReplace], activityOrder[i]);
                    optimizationProblem.AddPrecedence(activityOrder[addFrom + toAdd], activityOrder[i]);
                }
            }

            bool isSink = optimizationProblem.OutLabels[activityOrder[activityToReplace]];
            bool isSource = optimizationProblem.InLabels[activityOrder[activityToReplace]];

            for (int i = addFrom; i < addFrom + toAdd; i++)
            {
                optimizationProblem.AddPrecedence(activityOrder[activityToReplace], activityOrder[i]);
                optimizationProblem.AddPrecedence(activityOrder[i], activityOrder[addFrom + toAdd]);

                optimizationProblem.SetLabels(activityOrder[i], false, false);
            }

            optimizationProblem.SetLabels(activityOrder[activityToReplace], isSource, true);
            optimizationProblem.SetLabels(activityOrder[addFrom + toAdd], true, isSink);
        }



        /// <summary>
        /// Estimates a schedule horizon and draws release times, due dates and deadlines between 0
        /// and that horizon times the matching factor. Each of the three arrays is drawn
        /// independently and sorted ascending, so the values rise with activity id.
        /// </summary>
        protected void AssignTemporalConstraints(ref int[] releaseTimes, ref int[] duedates, ref int[] deadlines, int[] processingTimes, int[] resourceTypeRand, int[] resourceDemandRand)
        {
            Array.Sort(releaseTimes);

            int[] earliestStartTimes = GetEarliestStartTimes(releaseTimes, processingTimes);
            
            // The horizon is the completion time of the highest-id activity under zero release
            // times, or the resource-based estimate if that is larger.
            int lastStartTime = earliestStartTimes[NumberOfActivities - 1];
            int lastProcessingTime = processingTimes[NumberOfActivities - 1];

            int scheduleLengthByResources = EstimateScheduleLengthByResources(processingTimes, resourceTypeRand, resourceDemandRand);

            int maximalCompletionTime = lastStartTime + lastProcessingTime;
            maximalCompletionTime = Math.Max(maximalCompletionTime, scheduleLengthByResources);

            // Example: horizon 80 and ReleaseTimeFactor 0.5 give release times between 0 and 40.
            int maximalReleaseTime = (int)Math.Round(this.ReleaseTimeFactor * maximalCompletionTime);
            int minimalReleaseTime = 0;

            releaseTimes = randomGenerator.GetRandomArray(minimalReleaseTime, maximalReleaseTime, NumberOfActivities);

            Array.Sort(releaseTimes);
       
          

            int maximalDuedate = (int)Math.Round(this.DuedateFactor * maximalCompletionTime);
            int minimalDuedate = 0;

            duedates = randomGenerator.GetRandomArray(minimalDuedate, maximalDuedate, NumberOfActivities);

            Array.Sort(duedates);

           
            int maximalDeadline = (int)Math.Round(this.DeadlineFactor * maximalCompletionTime);
            int minimalDeadline = 0;

            deadlines = randomGenerator.GetRandomArray(minimalDeadline, maximalDeadline, NumberOfActivities);

            Array.Sort(deadlines);
        }

        /// <summary>
        /// Assigns low cost to the first 20% of a random permutation, middle cost up to 80%, and
        /// high cost to the rest. The array is filled in place.
        /// </summary>
        protected void AssignTardinessCosts(ref int[] tardinessCosts)
        {
            int length = tardinessCosts.Length;

            int[] randomOrder = GetRandomOrder(tardinessCosts.Length);

            // Example: 10 activities give n1 = 2 and n2 = 8, so 2 low, 6 middle and 2 high; 7
            // activities give n1 = 1 and n2 = ceil(5.6) = 6, so 1 low, 5 middle and 1 high.
            int n1 = (int)Math.Floor(length * 0.2);
            int n2 = (int)Math.Ceiling(length * 0.8);

            for (int i = 0; i < n1; i++)
            {
                tardinessCosts[randomOrder[i]] = TardinessCostLow;
            }

            for (int i = n1; i < n2; i++)
            {
                tardinessCosts[randomOrder[i]] = TardinessCostMiddle;
            }

            for (int i = n2; i < length; i++)
            {
                tardinessCosts[randomOrder[i]] = TardinessCostHigh;
            }
        }

        /// <summary>
        /// Computes start times in the network's vertex order, which must list every predecessor
        /// first, because each node reads its predecessors' start times. The scan over all j makes
        /// this quadratic in the activity count.
        /// </summary>
        protected int[] GetEarliestStartTimes(int[] releaseTimes, int[] processingTimes)
        {
            int[] orderOfActivities = ((OptimizationProblem)optimizationProblem).Ntna.OrderOfVertices;
            int[] startTimes = new int[NumberOfActivities];

            MinMaxDelegate meth;
            int minOrMax;

            for (int i = 0; i < NumberOfActivities; i++)
            {
                int nodeId = orderOfActivities[i];

                // A node with an in-label joins alternatives, so it waits only for its earliest
                // predecessor. Example: predecessors finishing at 12 and 20 give 12 here; for any
                // other node they give 20.
                if (((OptimizationProblem)optimizationProblem).Ntna.InLabels[nodeId] == true)
                {
                    meth = new MinMaxDelegate(Math.Min);
                    minOrMax = this.settings.MaxValue;
                }
                else
                {
                    meth = new MinMaxDelegate(Math.Max);
                    minOrMax = releaseTimes[nodeId];
                }

                for (int j = 0; j < NumberOfActivities; j++)
                {
                    if (optimizationProblem.IsPrecedence(j, nodeId))
                    {
                        minOrMax = meth(minOrMax, startTimes[j] + processingTimes[j]);
                    }
                }

                // The release time is always respected, on top of the precedence result.
                startTimes[nodeId] = Math.Max(releaseTimes[nodeId], minOrMax);
            }

            return startTimes;
        }

        /// <summary>
        /// Estimates a schedule length from resource use. For each resource it computes total work
        /// divided by capacity and total processing time. It takes the maximum of each over all
        /// resources and returns their truncated average.
        /// </summary>
        protected int EstimateScheduleLengthByResources(int[] processingTimes, int[] resourceType, int[] resourceDemand)
        {
            int maximalCompletionTime = 0;
            int maximalReleaseTime = 0;
            
            int numberOfResourcesToGenerate = optimizationProblem.Resources.Length;

            int[] resourceLoad = new int[numberOfResourcesToGenerate];
            int[] resourceLoad2 = new int[numberOfResourcesToGenerate];

            for (int i = 0; i < numberOfResourcesToGenerate; i++)
            {
                resourceLoad[i] = 0;
                resourceLoad2[i] = 0;
            }

            
            for (int i = 0; i < resourceType.Length; i++)
            {
                resourceLoad[resourceType[i]] += (processingTimes[i] * resourceDemand[i]);
                resourceLoad2[resourceType[i]] += processingTimes[i];
            }

            for (int i = 0; i < numberOfResourcesToGenerate; i++)
            {
                Resource resourceToCheck = (Resource)optimizationProblem.Resources[i];

                // Integer cast truncates; for example, a load of 22 on capacity 4 gives 5.
                int currentMaximalCompletionTime = (int)((double)resourceLoad[i] / resourceToCheck.Capacity);
                maximalCompletionTime = Math.Max(maximalCompletionTime, currentMaximalCompletionTime);

                maximalReleaseTime = Math.Max(maximalReleaseTime, resourceLoad2[i]);
            }

            // Example: a maximum work-based value of 5 and a maximum processing sum of 8 give (8 +
            // 5) / 2 = 6.5, truncated to 6. The two maxima may come from different resources.
            return (int)((maximalReleaseTime + maximalCompletionTime) / 2.0);

        }

        /// <summary>
        /// Builds a random permutation of 0 to n−1 by sorting the indices by random keys drawn
        /// between 1 and 10n. IntComparer keeps duplicate keys, so all n indices survive.
        /// </summary>
        protected int[] GetRandomOrder(int n)
        {
            int[] random = this.randomGenerator.GetRandomArray(1, 10 * n, n);
            SortedDictionary<int, int> dictionary = new SortedDictionary<int, int>(new IntComparer());

            for (int i = 0; i < n; i++)
            {
                dictionary.Add(random[i], i);
            }

            return dictionary.Values.ToArray();
        }

        /// <summary>
        /// Uses 2n draws between 1 and 100. Draw i at or below SequenceRatio gives a sequence (2).
        /// Otherwise draw n+i at or below AlternativeRatio gives an alternative (1), and anything
        /// else is parallel (0). Example: ratios 30 and 40 with draws 50 and 35 give 1.
        /// </summary>
        protected int[] GetBranchingTypes(int n)
        {
            int[] random = this.randomGenerator.GetRandomArray(1, 100, 2 * n);
            int[] randStructType = new int[n];

            for (int i = 0; i < n; i++)
            {
                if (this.SequenceRatio >= random[i])
                {
                    randStructType[i] = 2;
                }
                else if (this.AlternativeRatio >= random[n + i])
                {
                    randStructType[i] = 1;
                }
                else
                {
                    randStructType[i] = 0;
                }
            }

            return randStructType;
        }

        /// <summary>
        /// Linear search by id; throws when no resource has that id.
        /// </summary>
        protected Resource GetResource(int id)
        {
            foreach (IResource r in optimizationProblem.Resources)
            {
                Resource resource = (Resource)r;

                if (resource.Id == id)
                {
                    return resource;
                }
            }

            throw new ApplicationException("Resource with id = " + id + " not found!");
        }

        /// <summary>
        /// Collects activities whose resource has the given id, in the order the Activities
        /// collection yields them.
        /// </summary>
        protected List<Activity> GetActivitiesOnResource(int resourceId)
        {
            List<Activity> activitiesOnResources = new List<Activity>();

            foreach (IActivity a in optimizationProblem.Activities)
            {
                Activity activity = (Activity)a;

                if (activity.Resource.Id == resourceId)
                {
                    activitiesOnResources.Add(activity);
                }
            }

            return activitiesOnResources;
        }

        /// <summary>
        /// Joins the values with single spaces; an empty array gives an empty string.
        /// </summary>
        protected string ArrayToString(int[] array)
        {
            string arrayAsString = String.Empty;

            for (int i = 0; i < array.Length; i++)
            {
                if (i > 0)
                    arrayAsString += " ";

                arrayAsString += array[i];
            }

            return arrayAsString;
        }

        /// <summary>
        /// Left-pads with zeros; a number longer than the width is left whole.
        /// </summary>
        protected string ConvertNumberToString(int number, int numberOfDigits)
        {
            return number.ToString().PadLeft(numberOfDigits, '0');
        }

        /// <summary>
        /// Takes two consecutive random ids as a pair. An equal pair is split by moving the second
        /// id up by one, or down when it is the last id. Example: with 10 activities, (9, 9)
        /// becomes (9, 8) and (3, 3) becomes (3, 4).
        /// </summary>
        protected int[] GetRandomPairOfActivities(int[] randomActivitiesIds, int activitiesIdsCounter, bool positiveTimeLag)
        {
            int indexOfActivity1 = randomActivitiesIds[activitiesIdsCounter];
            int indexOfActivity2 = randomActivitiesIds[(activitiesIdsCounter + 1)];

            if (indexOfActivity1 == indexOfActivity2)
            {
                if (indexOfActivity2 == NumberOfActivities - 1)
                {
                    indexOfActivity2 = indexOfActivity2 - 1;
                }
                else
                {
                    indexOfActivity2 = indexOfActivity2 + 1;
                }
            }

            int innerIndex = indexOfActivity1;
            int outerIndex = indexOfActivity2;

            // Positive lags always point from the lower id to the higher.
            if (positiveTimeLag == true && indexOfActivity2 < indexOfActivity1)
            {
                innerIndex = indexOfActivity2;
                outerIndex = indexOfActivity1;
            }

            int tmp;
            // A negative lag is flipped when the first activity already lists the second among its
            // SuccessorsIds.
            if (positiveTimeLag == false && this.IsTimeLagFeasible(innerIndex, outerIndex, positiveTimeLag) == false)
            {
                // Swap if the time lag isn't feasible 
                tmp = innerIndex;
                innerIndex = outerIndex;
                outerIndex = tmp;
            }

            return new int[] { innerIndex, outerIndex };
        }

        /// <summary>
        /// Rejects a pair when, in the lag's direction, the reverse pair already exists in the
        /// direct SuccessorsIds list. A positive lag is rejected when the successor lists the
        /// predecessor; a negative one when the predecessor lists the successor.
        /// </summary>
        protected bool IsTimeLagFeasible(int predecessorId, int successorId, bool positiveTimeLag)
        {
            Activity predecessor = (Activity)optimizationProblem.Activities[predecessorId];
            Activity successor = (Activity)optimizationProblem.Activities[successorId];

            if (positiveTimeLag == true)
            {
                foreach (int sId in successor.SuccessorsIds)
                {
                    if (sId == predecessorId)
                    {
                        return false;
                    }
                }

                return true;
            }
           
            foreach (int pId in predecessor.SuccessorsIds)
            {
                if (pId == successorId)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
