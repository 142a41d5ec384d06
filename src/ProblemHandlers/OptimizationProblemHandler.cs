/*
 * Reads a text instance of scheduling with alternatives into an IOptimizationProblem and writes
 * one back out. Loading runs in a fixed order over one shared line pointer: resources, then
 * multi-mode activities, then product graphs, then orders, with one skipped line between sections.
 * Resources must come first because activity modes and dummy activities look them up. Each product
 * graph is expanded into single-mode activities, wrapping any node with several modes in a start
 * and end dummy. BuildOptimizationProblem then copies one product graph per order between a global
 * start and finish activity, and saving writes the current problem as one product with one order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using SchedulingWithAlternatives.SchedulingModels;

namespace SchedulingWithAlternatives.ProblemHandlers
{
    class OptimizationProblemHandler
    {
        /// <summary>
        /// Count read from the file plus one; the last index is the zero-capacity resource that
        /// dummy activities use.
        /// </summary>
        protected int numberOfResources;
        protected int numberOfActivities;
        /// <summary>
        /// Indexed by position in the file, which GetMultiModeActivity treats as the activity id.
        /// </summary>
        protected List<MultiModeActivity> multiModeActivities;
        /// <summary>
        /// Product graphs, each already expanded to single-mode activities, indexed by the product
        /// ids that orders refer to.
        /// </summary>
        protected OptimizationProblem[] products;
        /// <summary>
        /// Each order is stored at the index given by its own id, and BuildOptimizationProblem
        /// looks orders up by loop index, so ids are expected to cover 0 to count minus one.
        /// </summary>
        protected Order[] orders;
        protected ISettings settings;

        public OptimizationProblemHandler()
        {
            // Stays null until LoadInstance or the three-argument SaveInstance assigns it; the
            // writers used by the two-argument SaveInstance need it set.
            this.OptimizationProblem = null;
        }

        /// <summary>
        /// Gets the optimization problem.
        /// </summary>
        /// <value>
        /// The optimization problem.
        /// </value>
        public IOptimizationProblem OptimizationProblem { get; protected set; }

        /// <summary>
        /// Loads the optimization problem instance.
        /// </summary>
        /// <param name="filePath">The specification file path.</param>
        /// <param name="settings">The settings.</param>
        public void LoadInstance(string filePath, ISettings settings)
        {
            // Kept because the loaders read MinValue, MaxValue and UseGeneralTimeLags from it.
            this.settings = settings;
            using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read))
            {
                UTF8Encoding utf8Encoding = new UTF8Encoding();
                byte[] b = new byte[fs.Length];
                fs.Read(b, 0, (int)fs.Length);

                string str = utf8Encoding.GetString(b);
                // Turning CRLF into LF lets the split on "\n" give the same lines for either line
                // ending, with no trailing carriage return in the last token.
                str = Regex.Replace(str, "\r\n", "\n");
                string[] linesOfFile = Regex.Split(str, "\n");
                int linePointer = 0;

                // Created before the loaders because LoadResources registers resources on it and
                // later sections look them up through it.
                this.OptimizationProblem = new OptimizationProblem(this.settings.MinValue, this.settings.MaxValue);
                this.LoadResources(linesOfFile, ref linePointer);
                // Each of these increments skips the single separator line between sections.
                linePointer++;

                this.LoadActivities(linesOfFile, ref linePointer);
                linePointer++;

                this.LoadProducts(linesOfFile, ref linePointer);
                linePointer++;

                this.LoadOrders(linesOfFile, ref linePointer);

                this.BuildOptimizationProblem();
            }

            // Runs only after the whole graph, including the order wiring, is in place.
            this.OptimizationProblem.AssignAllAdditionalParameters();
        }

        public void SaveInstance(string filePath, GeneratorSettings settings)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            using (FileStream fs = File.Create(filePath))
            {
                // The writer is never disposed, so the Flush after each section is what pushes
                // buffered text into the file before the using block closes the stream.
                StreamWriter streamWriter = new StreamWriter(fs);
                
                this.WriteResources(streamWriter);
                streamWriter.WriteLine(string.Empty);
                streamWriter.Flush();

                this.WriteActivities(streamWriter);
                streamWriter.WriteLine(string.Empty);
                streamWriter.Flush();

                // Writes the activities as one product whose nodes are the activities themselves.
                this.WritePrecedencesAndTimeLags(streamWriter);
                streamWriter.WriteLine(string.Empty);
                streamWriter.Flush();

                this.WriteOrders(streamWriter, settings);
                streamWriter.WriteLine(string.Empty);
                streamWriter.Flush();
            }
        }

        public void SaveInstance(string filePath, IOptimizationProblem optimizationProblem, GeneratorSettings settings)
        {
            this.OptimizationProblem = optimizationProblem;
            this.SaveInstance(filePath, settings);
        }

        /// <summary>
        /// Concatenates stringToRepeat numberOfRepetitions times, so 3 and "ab" give "ababab"; a
        /// zero or negative count gives an empty string.
        /// </summary>
        protected string GetMultipleString(int numberOfRepetitions, string stringToRepeat)
        {
            string result = string.Empty;
            for (int i = 0; i < numberOfRepetitions; i++)
            {
                result += stringToRepeat;
            }
            return result;
        }

        /// <summary>
        /// Reads two lines: the first token of the first is the resource count, and the second
        /// lists that many capacities separated by single spaces. Resource ids follow position, and
        /// one extra resource is appended after them.
        /// </summary>
        protected void LoadResources(string[] linesOfFile, ref int linePointer)
        {
            var splittedLine = Regex.Split(linesOfFile[linePointer++], " ");
            // The +1 reserves the last index for the fake resource: with 3 in the file, resources
            // 0 to 2 take the capacities and resource 3 is the fake one.
            this.numberOfResources = Convert.ToInt32(splittedLine[0]) + 1;
            ((OptimizationProblem)this.OptimizationProblem).SetNumberOfResources(this.numberOfResources, false);

            splittedLine = Regex.Split(linesOfFile[linePointer++], " ");
            for (int i = 0; i < this.numberOfResources - 1; i++)
            {
                int capacity = Convert.ToInt32(splittedLine[i]);
                this.OptimizationProblem.AddResource(new Resource(i, capacity));
            }

            // fake resource has capacity equal to 0
            this.OptimizationProblem.AddResource(new Resource(this.numberOfResources - 1, 0));
        }

        /// <summary>
        /// Reads a count line and then that many activity lines. Ids come from each line, but
        /// lookups use list position, so the lines are expected in id order from 0.
        /// </summary>
        protected void LoadActivities(string[] linesOfFile, ref int linePointer)
        {
            var splittedLine = Regex.Split(linesOfFile[linePointer++], " ");
            this.numberOfActivities = Convert.ToInt32(splittedLine[0]);
            this.multiModeActivities = new List<MultiModeActivity>(this.numberOfActivities);
            for (int i = 0; i < this.numberOfActivities; i++)
            {
                var activity = this.GetActivityFromLineOfFile(linesOfFile[linePointer]);
                this.multiModeActivities.Add(activity);
                linePointer++;
            }
        }

        /// <summary>
        /// Reads a count line, then each product block in turn; GetOptimizationProblemForProduct
        /// moves the pointer past its block.
        /// </summary>
        protected void LoadProducts(string[] linesOfFile, ref int linePointer)
        {
            var splittedLine = Regex.Split(linesOfFile[linePointer++], " ");
            int numberOfProducts = Convert.ToInt32(splittedLine[0]);
            this.products = new OptimizationProblem[numberOfProducts];
            for (int i = 0; i < numberOfProducts; i++)
            {
                var product = this.GetOptimizationProblemForProduct(linesOfFile, ref linePointer);
                product.AssignAllAdditionalParameters();
                this.products[i] = product;
            }
        }

        /// <summary>
        /// Parses one product block: a header whose second token is the node count, then one line
        /// per node. The node lines are read three times at offsets from the pointer: to size the
        /// problem, to create activities and record each node's start and end ids, and to add
        /// precedences. Precedences need every node's ids already recorded, including those of
        /// later successors, and only this last pass moves the pointer.
        /// </summary>
        protected OptimizationProblem GetOptimizationProblemForProduct(string[] linesOfFile, ref int linePointer)
        {
            var optimizationProblem = new OptimizationProblem(this.settings.MinValue, this.settings.MaxValue);

            var splittedLine = Regex.Split(linesOfFile[linePointer++], " ");
            int numberOfNodes = Convert.ToInt32(splittedLine[1]);

            int numberOfActivities = 0;

            for (int i = 0; i < numberOfNodes; i++)
            {
                var activityInfo = Regex.Split(linesOfFile[linePointer + i], " ");
                int activityId = Convert.ToInt32(activityInfo[1]);
                var currentActivity = this.GetMultiModeActivity(activityId);

                // dummy activities for multi-mode activities
                numberOfActivities += currentActivity.NumberOfModes;
                // A node with several modes also gets a start and end dummy, so nodes with 1 and 3
                // modes give 1 + 3 + 2 = 6 activities.
                if (currentActivity.NumberOfModes > 1)
                {
                    numberOfActivities += 2;
                }
            }

            optimizationProblem.SetNumberOfActivities(numberOfActivities);

            int activityIndex = 0;
            // Map a node id to the id of the node's first and last activity; for a single-mode
            // node both point at the same activity.
            var nodeStartIndexPositions = new Dictionary<int, int>();
            var nodeEndIndexPositions = new Dictionary<int, int>();

            for (int i = 0; i < numberOfNodes; i++)
            {
                this.ConvertMultiModeToSingleModeActivities(linesOfFile[linePointer + i], optimizationProblem, ref activityIndex, nodeStartIndexPositions, nodeEndIndexPositions);
            }

            for (int i = 0; i < numberOfNodes; i++)
            {
                this.AssignPrecedencesForNode(linesOfFile[linePointer], optimizationProblem, nodeStartIndexPositions, nodeEndIndexPositions);
                linePointer++;
            }

            return optimizationProblem;
        }

        /// <summary>
        /// Each order line holds id, product id, release time, due date and weight, separated by
        /// single spaces.
        /// </summary>
        protected void LoadOrders(string[] linesOfFile, ref int linePointer)
        {
            var splittedLine = Regex.Split(linesOfFile[linePointer++], " ");
            int numberOfOrders = Convert.ToInt32(splittedLine[0]);
            this.orders = new Order[numberOfOrders];

            for (int i = 0; i < numberOfOrders; i++)
            {
                splittedLine = Regex.Split(linesOfFile[linePointer++], " ");
                int id = Convert.ToInt32(splittedLine[0]);
                int productId = Convert.ToInt32(splittedLine[1]);
                int releaseTime = Convert.ToInt32(splittedLine[2]);
                int duedate = Convert.ToInt32(splittedLine[3]);
                int weight = Convert.ToInt32(splittedLine[4]);

                var order = new Order(id, productId, releaseTime, duedate, weight);
                this.orders[id] = order;
            }
        }

        /// <summary>
        /// Lays out the combined problem: id 0 is a start dummy, each order's copied product
        /// activities follow in order sequence, and the last id is a finish dummy. Two orders on
        /// products of 6 and 4 activities give 2 + 6 + 4 = 12 ids, 0 to 11.
        /// </summary>
        protected void BuildOptimizationProblem()
        {
            int numberOfActivities = 2;

            foreach (var order in this.orders)
            {
                var productProblem = this.products[order.ProductId];
                numberOfActivities += productProblem.Activities.Length;
            }

            ((OptimizationProblem)this.OptimizationProblem).SetNumberOfActivities(numberOfActivities);
            // Zero duration and demand on the zero-capacity resource, release 0, due date and
            // deadline at MaxValue and zero costs, so it only anchors the graph.
            var startingNodeActivity = new Activity(0, "0", 0, this.GetDummyResource(), 0, 0, this.settings.MaxValue, this.settings.MaxValue, 0, 0, this.settings.MinValue);
            this.OptimizationProblem.AddActivity(startingNodeActivity);
            
            int orderActivitiesCounter = 1;
            var orderStartActivityIdDictionary = new Dictionary<int, int>();
            var orderEndActivityIdDictionary = new Dictionary<int, int>();

            foreach (var order in this.orders)
            {
                this.AddOrderToOverallOptimizationProblem(order, ref orderActivitiesCounter, orderStartActivityIdDictionary, orderEndActivityIdDictionary);
            }

            var finishingNodeActivity = new Activity(numberOfActivities - 1, (numberOfActivities - 1).ToString(), 0, this.GetDummyResource(), 0, 0, this.settings.MaxValue, this.settings.MaxValue, 0, 0, this.settings.MinValue);
            this.OptimizationProblem.AddActivity(finishingNodeActivity);

            // Puts each order's first copied activity after the global start and its last copied
            // activity before the global finish; both dictionaries are keyed by order id and read
            // here by loop index.
            for (int i = 0; i < this.orders.Length; i++)
            {
                this.OptimizationProblem.AddPrecedence(0, orderStartActivityIdDictionary[i]);
                this.OptimizationProblem.AddPrecedence(orderEndActivityIdDictionary[i], numberOfActivities - 1);
                this.OptimizationProblem.SetLabels(0, false, false);
                this.OptimizationProblem.SetLabels(numberOfActivities - 1, false, false);
            }
        }

        /// <summary>
        /// Parses one activity line: id and mode count, then resource id, processing time and
        /// demand for each mode, then release time, due time, tardiness cost and processing cost.
        /// For "3 2 0 5 1 1 4 0 0 10 2 1", activity 3 has mode 0 on resource 0 for 5 units with
        /// demand 1 and mode 1 on resource 1 with demand 0. Its release is 0, due 10, tardiness
        /// cost 2 and processing cost 1.
        /// </summary>
        protected MultiModeActivity GetActivityFromLineOfFile(string lineOfFile)
        {
            var splittedLine = Regex.Split(lineOfFile, " ");
            int id = Convert.ToInt32(splittedLine[0]);
            int numberOfModes = Convert.ToInt32(splittedLine[1]);
            int currentPoint = 2;

            Resource[] resources = new Resource[numberOfModes];
            int[] processingTimes = new int[numberOfModes];
            int[] resourceDemands = new int[numberOfModes];
            for (int i = 0; i < numberOfModes; i++)
            {
                // Resources must already be loaded, since each mode's resource is looked up on the
                // overall problem by id.
                resources[i] = this.GetResource(Convert.ToInt32(splittedLine[currentPoint++]));
                processingTimes[i] = Convert.ToInt32(splittedLine[currentPoint++]);
                resourceDemands[i] = Convert.ToInt32(splittedLine[currentPoint++]);

                // Zero demand forces zero processing time whatever the file says, so mode 1 in the
                // example gets 0 instead of 4.
                if (resourceDemands[i] == 0)
                {
                    processingTimes[i] = 0;
                }
            }

            int releaseTime = Convert.ToInt32(splittedLine[currentPoint++]);
            int dueTime = Convert.ToInt32(splittedLine[currentPoint++]);
            int tardinessCost = Convert.ToInt32(splittedLine[currentPoint++]);
            int processingCost = Convert.ToInt32(splittedLine[currentPoint]);
            int schedule = 0;
            var activity = new MultiModeActivity(id, numberOfModes, releaseTime, dueTime, tardinessCost, processingCost, schedule, this.OptimizationProblem.MinValue);
            for (int i = 0; i < numberOfModes; i++)
            {
                activity.DefineMode(i, resources[i], processingTimes[i], resourceDemands[i]);
            }

            return activity;
        }

        /// <summary>
        /// Copies one product graph into the overall problem for an order. Each product activity
        /// gets the next free overall id and the order's release time, and activityIdDictionary
        /// maps product ids to overall ids so precedences, labels and time lags carry across. The
        /// first and last copied ids are recorded as the order's start and end.
        /// </summary>
        protected void AddOrderToOverallOptimizationProblem(Order order, ref int activitiesCounter, Dictionary<int,int> orderStartActivityIdDictionary, Dictionary<int,int> orderEndActivityIdDictionary)
        {
            orderStartActivityIdDictionary.Add(order.Id, activitiesCounter);

            var productOptProblem = this.products[order.ProductId];
            var activityIdDictionary = new Dictionary<int, int>();
            foreach (var activity in productOptProblem.Activities)
            {
                var orderActivity = (Activity)activity;
                var newActivity = new Activity(orderActivity, activitiesCounter);
                newActivity.SetReleaseTime(order.ReleaseTime);
                this.OptimizationProblem.AddActivity(newActivity);
                activityIdDictionary.Add(orderActivity.Id, activitiesCounter);
                activitiesCounter++;
            }

            // The last copied activity stands for the order's completion and receives its due
            // date, with its weight as tardiness cost. When the due date equals MaxValue, the
            // product's own values stay.
            var finishingActivity = (Activity)this.OptimizationProblem.Activities[activitiesCounter - 1];
            if (order.Duedate != this.settings.MaxValue)
            {
                finishingActivity.Duedate = order.Duedate;
                finishingActivity.TardinessCost = order.Weight;
            }

            foreach (var activity in productOptProblem.Activities)
            {
                var orderActivity = (Activity)activity;
                int[] orderActivitySuccessors = orderActivity.SuccessorsIds;
                
                foreach (var successorActivityId in orderActivitySuccessors)
                {
                    this.OptimizationProblem.AddPrecedence(activityIdDictionary[orderActivity.Id], activityIdDictionary[successorActivityId]);
                }
                this.OptimizationProblem.SetLabels(
                    activityIdDictionary[orderActivity.Id], 
                    productOptProblem.InLabels[orderActivity.Id], 
                    productOptProblem.OutLabels[orderActivity.Id]);
            }

            orderEndActivityIdDictionary.Add(order.Id, activitiesCounter - 1);

            if (this.settings.UseGeneralTimeLags)
            {
                this.AddAdditionalTimeLags(productOptProblem, activityIdDictionary);
            }
        }

        /// <summary>
        /// Copies the product's whole time-lag matrix onto the overall ids, every pair including i
        /// equal to j. Matrix indices are used as product activity ids, so those ids are expected
        /// to equal array positions.
        /// </summary>
        protected void AddAdditionalTimeLags(OptimizationProblem productOptProblem, Dictionary<int, int> orderActivityIdToOverallActivityIdDictionary)
        {
            for (int i = 0; i < productOptProblem.Activities.Length; i++)
            {
                for (int j = 0; j < productOptProblem.Activities.Length; j++)
                {
                    int lag = productOptProblem.TimeLags[i, j];
                    int activity1 = orderActivityIdToOverallActivityIdDictionary[i];
                    int activity2 = orderActivityIdToOverallActivityIdDictionary[j];

                    this.OptimizationProblem.AddTimeLag(activity1, activity2, lag);
                }
            }
        }

        /// <summary>
        /// Turns one node line into single-mode activities. Its tokens are node id, activity id, a
        /// third value used only in the id string, then a mandatory flag and a selected flag, where
        /// a positive value means true. A one-mode node becomes one activity that is both the
        /// node's start and end. A node with several modes becomes a start dummy, one activity per
        /// mode and an end dummy, with each mode placed between the dummies by precedence and zero
        /// time lag.
        /// </summary>
        protected void ConvertMultiModeToSingleModeActivities(string lineOfFile, IOptimizationProblem optimizationProblem, ref int activitiesCounter, Dictionary<int, int> nodeStartIdDictionary, Dictionary<int, int> nodeEndIdDictionary)
        {
            var node = Regex.Split(lineOfFile, " ");
            int nodeId = Convert.ToInt32(node[0]);
            int activityId = Convert.ToInt32(node[1]);
            int numberOfSuccessors = Convert.ToInt32(node[2]);
            bool isMandatoryInTheSchedule = Convert.ToInt32(node[3]) > 0;
            bool isSelectedForScheduling = Convert.ToInt32(node[4]) > 0;

            var multiModeActivity = this.GetMultiModeActivity(activityId);

            Activity dummyActivityStart;
            if (multiModeActivity.NumberOfModes > 1)
            {
                dummyActivityStart = new Activity(activitiesCounter, "dummy", 0, this.GetDummyResource(), 0, 0, this.settings.MaxValue, this.settings.MaxValue, 0, 0, this.settings.MinValue);
                optimizationProblem.AddActivity(dummyActivityStart);
                // The start dummy takes the mandatory flag as in-label and true as out-label. The
                // end dummy below takes true and the selected flag, while the modes get false for
                // both.
                optimizationProblem.SetLabels(activitiesCounter, isMandatoryInTheSchedule, true);
                nodeStartIdDictionary.Add(nodeId, activitiesCounter);
                // The end id is reserved before the modes exist: with activitiesCounter 4 and 3
                // modes, the start dummy is 4, the modes are 5, 6 and 7, and the end dummy is 4 +
                // 3 + 1 = 8.
                nodeEndIdDictionary.Add(nodeId, activitiesCounter + multiModeActivity.NumberOfModes + 1);
                activitiesCounter++;
            }

            for (int i = 0; i < multiModeActivity.NumberOfModes; i++)
            {
                int processingTime = multiModeActivity.ProcessingTimes[i];
                var resource = multiModeActivity.Resources[i];
                int resourceDemand = multiModeActivity.ResourceDemands[i];
                // All modes of a node share one string id: node 2, activity 7 and third token 1
                // give "2.7.1".
                string id = nodeId + "." + multiModeActivity.Id + "." + numberOfSuccessors;
 
                var activity = new Activity(activitiesCounter, id, processingTime, resource, resourceDemand, multiModeActivity.ReleaseTime, multiModeActivity.Duedate, multiModeActivity.Deadline, multiModeActivity.TardinessCost, multiModeActivity.ProcessingCost,
                    this.settings.MinValue);
                optimizationProblem.AddActivity(activity);

                if (multiModeActivity.NumberOfModes > 1)
                {
                    optimizationProblem.SetLabels(activitiesCounter, false, false);
                    optimizationProblem.AddPrecedence(nodeStartIdDictionary[nodeId], activitiesCounter);
                    optimizationProblem.AddTimeLag(nodeStartIdDictionary[nodeId], activitiesCounter, 0);
                    optimizationProblem.AddPrecedence(activitiesCounter, nodeEndIdDictionary[nodeId]);
                    optimizationProblem.AddTimeLag(activitiesCounter, nodeEndIdDictionary[nodeId], 0);
                }
                else
                {
                    optimizationProblem.SetLabels(activitiesCounter, isMandatoryInTheSchedule, isSelectedForScheduling);
                    nodeStartIdDictionary.Add(nodeId, activitiesCounter);
                    nodeEndIdDictionary.Add(nodeId, activitiesCounter);
                }

                activitiesCounter++;
            }

            if (multiModeActivity.NumberOfModes > 1)
            {
                var dummyActivityEnd = new Activity(activitiesCounter, "dummy", 0, this.GetDummyResource(), 0, 0, this.settings.MaxValue, this.settings.MaxValue, 0, 0, this.settings.MinValue);
                optimizationProblem.AddActivity(dummyActivityEnd);
                optimizationProblem.SetLabels(activitiesCounter, true, isSelectedForScheduling);
                activitiesCounter++;
            }
        }

        /// <summary>
        /// Reads the successor part of a node line: token 5 is the successor count, followed by
        /// pairs of successor node id and time lag. Each pair links this node's end activity to the
        /// successor's start activity. With general time lags on, a count of disjunctions and more
        /// node and lag pairs follow, which add only time lags, without a precedence.
        /// </summary>
        protected void AssignPrecedencesForNode(string lineOfFile, IOptimizationProblem optimizationProblem, Dictionary<int, int> nodeStartIdDictionary, Dictionary<int, int> nodeEndIdDictionary)
        {
            var node = Regex.Split(lineOfFile, " ");
            int nodeId = Convert.ToInt32(node[0]);
            int numberOfSuccessors = Convert.ToInt32(node[5]);

            for (int i = 0; i < numberOfSuccessors; i++)
            {
                int successorNodeId = Convert.ToInt32(node[6 + 2 * i]);
                int timeLag = Convert.ToInt32(node[7 + 2 * i]);

                optimizationProblem.AddPrecedence(nodeEndIdDictionary[nodeId], nodeStartIdDictionary[successorNodeId]);
                optimizationProblem.AddTimeLag(nodeEndIdDictionary[nodeId], nodeStartIdDictionary[successorNodeId], timeLag);
            }

            if (!this.settings.UseGeneralTimeLags)
            {
                return;
            }

            // Points just past the successor pairs at 6 + 2n: two successors use tokens 6 to 9, so
            // the count sits at 8 + 2 = 10, and no successors give 6.
            int currentLinePosition = 8 + 2 * (numberOfSuccessors - 1);
            int numberOfDisjunctions = Convert.ToInt32(node[currentLinePosition++]);
            for (int i = 0; i < numberOfDisjunctions; i++)
            {
                int anotherNodeId = Convert.ToInt32(node[currentLinePosition + 2 * i]);
                int anotherNodeStartId = nodeStartIdDictionary[anotherNodeId];
                int timeLag = Convert.ToInt32(node[currentLinePosition + 1 + 2 * i]);

                optimizationProblem.AddTimeLag(nodeEndIdDictionary[nodeId], anotherNodeStartId, timeLag);
            }
        }

        /// <summary>
        /// The embedded "\r\n" splits the output into a count line and a line of capacities
        /// separated by spaces.
        /// </summary>
        protected void WriteResources(StreamWriter streamWriter)
        {
            string lineOfFile = this.OptimizationProblem.Resources.Length.ToString() + "\r\n";
            for (int i = 0; i < this.OptimizationProblem.Resources.Length; i++)
            {
                lineOfFile += this.OptimizationProblem.Resources[i].Capacity;
                if (i < this.OptimizationProblem.Resources.Length - 1)
                {
                    lineOfFile += " ";
                }
            }

            streamWriter.WriteLine(lineOfFile);
        }

        /// <summary>
        /// Writes the activity count, then each activity's GetInstanceString with a trailing space,
        /// one per line.
        /// </summary>
        protected void WriteActivities(StreamWriter streamWriter)
        {
            streamWriter.WriteLine(this.OptimizationProblem.Activities.Length.ToString());

            foreach (var a in this.OptimizationProblem.Activities)
            {
                Activity activity = (Activity)a;
                string lineOfFile = string.Empty;
                lineOfFile += activity.GetInstanceString() + " ";

                streamWriter.WriteLine(lineOfFile);
            }
        }

        /// <summary>
        /// Writes all activities as one product: "1" as product count, a header whose second token
        /// is the node count, then one node line per activity. Each line uses the id as both node
        /// and activity id, 0 as third token, then the two labels, the successors with lags and the
        /// other time lags. This is the layout that ConvertMultiModeToSingleModeActivities and
        /// AssignPrecedencesForNode read.
        /// </summary>
        protected void WritePrecedencesAndTimeLags(StreamWriter streamWriter)
        {
            string lineOfFile = "1";
            streamWriter.WriteLine(lineOfFile);
            lineOfFile = "0 " + this.OptimizationProblem.Activities.Length.ToString();
            streamWriter.WriteLine(lineOfFile);
            foreach (var a in this.OptimizationProblem.Activities)
            {
                Activity activity = (Activity)a;
                lineOfFile = string.Empty;
                lineOfFile += activity.Id.ToString() + " " + activity.Id.ToString() + " ";
                lineOfFile += "0 ";
                lineOfFile += this.GetLabelsString(activity) + " ";
                lineOfFile += this.GetActivityPrecedencesString(activity) + " ";
                lineOfFile += this.GetActivityTimeLagsString(activity);

                streamWriter.WriteLine(lineOfFile);
            }
        }

        /// <summary>
        /// Writes one order with id 0, product 0, release 0, due date settings.MaxValue and weight
        /// 0. When that matches the MaxValue used while loading, the product's own due dates are
        /// kept.
        /// </summary>
        protected void WriteOrders(StreamWriter streamWriter, GeneratorSettings settings)
        {
            string lineOfFile = "1";
            streamWriter.WriteLine(lineOfFile);
            lineOfFile = "0 0 0 " + settings.MaxValue.ToString() +" 0";
            streamWriter.WriteLine(lineOfFile);
        }

        /// <summary>
        /// Gives "1" or "0" for the in-label, then the same for the out-label, for example "1 0".
        /// </summary>
        protected string GetLabelsString(IActivity activity)
        {
            string result = string.Empty;
            if (this.OptimizationProblem.InLabels[activity.Id])
            {
                result += "1 ";
            }
            else
            {
                result += "0 ";
            }
            if (this.OptimizationProblem.OutLabels[activity.Id])
            {
                result += "1";
            }
            else
            {
                result += "0";
            }

            return result;
        }

        /// <summary>
        /// Gives the successor count followed by pairs of successor id and lag, for example "2 5 0
        /// 7 3"; a negative lag other than MinValue throws.
        /// </summary>
        protected string GetActivityPrecedencesString(IActivity activity)
        {
            string result = activity.SuccessorsIds.Length.ToString();

            foreach (var pa in activity.SuccessorsIds)
            {
                if (this.OptimizationProblem.TimeLags[activity.Id, pa] < 0 && this.OptimizationProblem.TimeLags[activity.Id, pa] != this.OptimizationProblem.MinValue)
                {
                    throw new ApplicationException("time lags are not defined correctly!");
                }

                result += " " + pa.ToString() + " " + this.OptimizationProblem.TimeLags[activity.Id, pa];
            }

            return result;
        }

        /// <summary>
        /// Lists lags to activities that are neither successors nor the activity itself and whose
        /// lag exceeds MinValue, prefixed by their count, for example "1 4 -2". With none, the
        /// result is "0".
        /// </summary>
        protected string GetActivityTimeLagsString(IActivity activity)
        {
            string result = string.Empty;
            int counter = 0;

            foreach (Activity pa in this.OptimizationProblem.Activities)
            {
                if (!this.OptimizationProblem.IsPrecedence(activity.Id, pa.Id) &&
                    activity.Id != pa.Id &&
                    this.OptimizationProblem.TimeLags[activity.Id, pa.Id] > this.OptimizationProblem.MinValue)
                {
                    result += " " + pa.Id.ToString() + " " + this.OptimizationProblem.TimeLags[activity.Id, pa.Id];
                    counter++;
                }
            }
            return counter.ToString() + result;
        }

        protected MultiModeActivity GetMultiModeActivity(int activityId)
        {
            return this.multiModeActivities[activityId];
        }

        protected Resource GetResource(int resourceId)
        {
            return (Resource)this.OptimizationProblem.Resources[resourceId];
        }

        /// <summary>
        /// The last resource is the zero-capacity one that LoadResources appends.
        /// </summary>
        protected Resource GetDummyResource()
        {
            return this.GetResource(this.numberOfResources - 1);
        }

        /// <summary>
        /// Parses a schedule line: token 0 is not read, token 1 equal to 1 marks the activity
        /// scheduled, token 2 is the start time, and exactly ResourceDemand tokens of assigned
        /// units follow. For demand 2, "5 1 10 0 3" starts at 10 on units 0 and 3; a line of any
        /// other length throws.
        /// </summary>
        protected void AssignActivitySchedule(IOptimizationProblem optimizationProblem, int activityId, string lineOfFile)
        {
            var activity = optimizationProblem.Activities[activityId];
            var splittedLine = Regex.Split(lineOfFile, " ");
            bool isScheduled = Convert.ToInt32(splittedLine[1]) == 1;

            if (!isScheduled)
            {
                return;
            }

            int startingTime = Convert.ToInt32(splittedLine[2]);
            int[] resourceDemands = new int[activity.ResourceDemand];

            if (splittedLine.Length != activity.ResourceDemand + 3)
            {
                throw new ApplicationException("Incorrect number of assigned resource units for activity " + activity.Id.ToString() + "!");
            }

            for (int j = 0; j < activity.ResourceDemand; j++)
            {
                resourceDemands[j] = Convert.ToInt32(splittedLine[3 + j]);
            }

            activity.Schedule(startingTime, resourceDemands);
        }

        protected struct Order
        {
            public int Id;
            public int ProductId;
            public int ReleaseTime;
            public int Duedate;
            public int Weight;

            public Order(int id, int productId, int releaseTime, int duedate, int weight)
            {
                this.Id = id;
                this.ProductId = productId;
                this.ReleaseTime = releaseTime;
                this.Duedate = duedate;
                this.Weight = weight;
            }
        }
    }
}
