using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using SchedulingWithAlternatives.ProblemHandlers;
using SchedulingWithAlternatives.Exceptions;

namespace SchedulingWithAlternatives.SchedulingModels
{
    /// <summary>
    /// Class representing the NestedTemporalNetwork - graph in which alternatives after particular process
    /// are merging before another process. Alternatives should be nested, which means that they are initiated
    /// as a result of OR split and merged as a result of OR join.
    /// </summary>
    class NestedTemporalNetworkWithAlternatives
    {
        #region Protected structures

        /// <summary>
        /// A node with exactly one predecessor and one successor during the reduction done by
        /// IsNested. It is used both as key and as value in the sorted queue.
        /// </summary>
        protected struct LexicographicalNode
        {
            public int Id;
            public int PredecessorId;
            public int SuccessorId;

            public LexicographicalNode(int id, int predecessorId, int successorId)
            {
                this.Id = id;
                this.PredecessorId = predecessorId;
                this.SuccessorId = successorId;
            }
        }

        /// <summary>
        /// Orders nodes by predecessor, then successor, then id. Nodes that run in parallel between
        /// the same pair of neighbours therefore sit next to each other in the queue, and the id
        /// keeps every key distinct. The subtractions cannot overflow because all ids lie in
        /// 0..activitiesCount - 1.
        /// </summary>
        protected class LexicographicalComparer : IComparer
        {
            public int Compare(LexicographicalNode node1, LexicographicalNode node2)
            {
                if (node1.PredecessorId != node2.PredecessorId)
                    return node1.PredecessorId - node2.PredecessorId;
                if (node1.SuccessorId != node2.SuccessorId)
                    return node1.SuccessorId - node2.SuccessorId;
                return node1.Id - node2.Id;
            }

            /// <summary>
            /// The non-generic SortedList calls this overload. Both arguments must be boxed
            /// LexicographicalNode values, or the cast throws InvalidCastException.
            /// </summary>
            public int Compare(object node1, object node2)
            {
                return this.Compare((LexicographicalNode)node1, (LexicographicalNode)node2);
            }
        }

        #endregion

        #region Protected fields

        protected int activitiesCount;

        /// <summary>
        /// successors and predecessors mirror each other; AddPrecedence and RemovePrecedence always
        /// update both.
        /// </summary>
        protected List<int>[] successors;

        protected List<int>[] predecessors;

        /// <summary>
        /// The transitive closure of successors. It is valid only after PropagatePrecedences and is
        /// not kept up to date by later edge changes.
        /// </summary>
        protected List<int>[] propagatedSuccessors;

        #endregion

        #region Constructors

        /// <summary>
        /// Every per-node array is sized activitiesCount and uses -1 for "not assigned".
        /// AllAlternativeBorders stays empty until AssignAlternativeBranchings runs.
        /// </summary>
        public NestedTemporalNetworkWithAlternatives(int activitiesCount)
        {
            this.activitiesCount = activitiesCount;

            successors = new List<int>[activitiesCount];
            predecessors = new List<int>[activitiesCount];
            propagatedSuccessors = new List<int>[activitiesCount];
            this.InLabels = new bool[activitiesCount];
            this.OutLabels = new bool[activitiesCount];
            this.NearestOpenAlts = new int[activitiesCount];
            this.NearestCloseAlts = new int[activitiesCount];
            this.TopologyNumbers = new int[activitiesCount];
            this.OrderOfVertices = new int[activitiesCount];
            this.AllAlternativeBorders = new int[0][];

            for (int i = 0; i < activitiesCount; i++)
            {
                successors[i] = new List<int>();
                predecessors[i] = new List<int>();
                propagatedSuccessors[i] = new List<int>();
                this.NearestOpenAlts[i] = -1;
                this.NearestCloseAlts[i] = -1;
                this.TopologyNumbers[i] = -1;
                this.OrderOfVertices[i] = -1;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Property which returns the array of booleans indicating whether for i-th node 
        /// the inLabel is true or false. In other words - does node have inLabel or not.
        /// </summary>
        public bool[] InLabels { get; protected set; }

        /// <summary>
        /// Property which returns the array of booleans indicating whether for i-th node 
        /// the outLabel is true or false. In other words - does node have outLabel or not.
        /// </summary>
        public bool[] OutLabels { get; protected set; }

        /// <summary>
        /// Property which returns the array of nearest open alternatives for each node in
        /// temporal network. If current node has an inLabel then the nearest open alternative
        /// will belong to its predecessor. 
        /// </summary>
        public int[] NearestOpenAlts { get; protected set; }

        /// <summary>
        /// Property which returns the array of nearest close alternatives for each node in
        /// temporal network. 
        /// </summary>
        public int[] NearestCloseAlts { get; protected set; }

        /// <summary>
        /// Property which returns the array of topology numbers - numbers of every node in topological graph.
        /// If TopologyNumbers[5] is 2, that means that node number 5 is third node in topology.
        /// </summary>
        public int[] TopologyNumbers { get; protected set; }

        /// <summary>
        /// Property which returns the array of activity numbers that are used to identify vertices in temporal
        /// network. OrderOfVertices[2] with value 5 means that in third positition in topological graph
        /// is vertice 6. OrderOfVertices is reverse array of TopologyNumbers.  
        /// </summary>
        public int[] OrderOfVertices { get; protected set; }

        /// <summary>
        /// Property which returns the array of two-dimensional arrays which indicated for 
        /// current alternative borders of activities where alternative is initiated and
        /// when exactly is terminated.  
        /// </summary>
        public int[][] AllAlternativeBorders { get; protected set; }

        /// <summary>
        /// This method rreturns an integer array containing all predecessors of the specified node.
        /// </summary>
        /// <param name="activityId">The node for which the array of predecessors is returned</param>
        /// <returns>Integer array containing predecessor ids of the specified node</returns>
        public int[] Predecessors(int activityId)
        {
            return this.predecessors[activityId].ToArray();
        }

        /// <summary>
        /// This method rreturns an integer array containing all successors of the specified node.
        /// </summary>
        /// <param name="activityId">The node for which the array of successors is returned</param>
        /// <returns>Integer array containing successor ids of the specified node</returns>
        public int[] Successors(int activityId)
        {
            return this.successors[activityId].ToArray();
        }

        /// <summary>
        /// This method is used to create a list of propagated successors for every element.
        /// </summary>
        public void PropagatePrecedences()
        {
            // Rebuilt from the direct successors on every call, so earlier results do not carry
            // over. Requires OrderOfVertices to be filled by FindTopology.
            this.propagatedSuccessors = new List<int>[activitiesCount];

            for (int i = 0; i < activitiesCount; i++)
            {
                this.propagatedSuccessors[i] = new List<int>(successors[i]);
            }

            // Update the list of propagated successors
            for (int i = activitiesCount - 1; i >= 0; i--)
            {
                // Walking in reverse topological order completes each node's closure before it is
                // merged into its predecessors. For the chain 0→1→2, node 1 ends with {2}, and
                // then node 0 gets {1} ∪ {2} = {1, 2}.
                int row = this.OrderOfVertices[i];

                // Each predecessor inherits the list of all propagated successors
                // of the successor in hand
                for (int j = 0, size = this.predecessors[row].Count; j < size; j++)
                {
                    int predecessor = this.predecessors[row][j];

                    // Union drops duplicates, so a successor reachable along several paths appears
                    // once.
                    this.propagatedSuccessors[predecessor] =
                        new List<int>(this.propagatedSuccessors[predecessor].Union(this.propagatedSuccessors[row]));
                }
            }

        }

        /// <summary>
        /// This method checks if the precedence between specified activities exists.
        /// </summary>
        /// <param name="predecessor">Predecessor from the precedence pair.</param>
        /// <param name="successor">Successor from the precedence pair.</param>
        /// <returns>True if the relation exists, otherwise false</returns>
        public bool IsPrecedence(int predecessor, int successor)
        {
            // Checks direct edges only; reachability needs IsPropagatedPrecedence after
            // PropagatePrecedences.
            return successors[predecessor].Contains(successor);
        }

        /// <summary>
        /// This method checks if the propagated precedence between specified activities exists.
        /// </summary>
        /// <param name="predecessor">Predecessor from the precedence pair.</param>
        /// <param name="successor">Successor from the precedence pair.</param>
        /// <returns>True if the relation exists, otherwise false</returns>
        public bool IsPropagatedPrecedence(int predecessor, int successor)
        {
            return propagatedSuccessors[predecessor].Contains(successor);
        }

        /// <summary>
        /// This method adds the precedence relation between activity1 and activity2.
        /// Activity1 is precedent to activity2.
        /// </summary>
        /// <param name="predecessor">Predecessor activity</param>
        /// <param name="successor">Successor activity</param>
        public void AddPrecedence(int predecessor, int successor)
        {
            // There is no duplicate check. Adding the same edge twice stores it twice, and
            // RemovePrecedence then removes only one copy.
            successors[predecessor].Add(successor);
            predecessors[successor].Add(predecessor);
        }

        /// <summary>
        /// This method removes the precedence relation between activity1 and activity2.
        /// Activity1 is not precendent to activity2 anymore.
        /// </summary>
        /// <param name="predecessor">Predecessor activity</param>
        /// <param name="successor">Successor activity</param>
        public void RemovePrecedence(int predecessor, int successor)
        {
            successors[predecessor].Remove(successor);
            predecessors[successor].Remove(predecessor);
        }

        /// <summary>
        /// This method sets the inLabel and outLabel for specified node in temporal graph.
        /// </summary>
        /// <param name="node">>Node to which the labels are set</param>
        /// <param name="inLabel">Indicator if node has inLabel</param>
        /// <param name="outLabel">Indicator if node has outLabel</param>
        public void SetLabels(int node, bool inLabel, bool outLabel)
        {
            this.InLabels[node] = inLabel;
            this.OutLabels[node] = outLabel;
        }

        /// <summary>
        /// This method is used to initialize the the array of open and close alternatives for
        /// every node. It is started from the open alternatives, so that every next node get the
        /// the open alternative value that is closest to it. Nodes which have inLabel are an exception
        /// - in that case, nearest open alternative is calculated from the predecessor. 
        /// Second part is doing the same thing for close alternatives. It starts in the back of 
        /// the graph from the single merge node. Nodes which have outLabel are an exceptions - 
        /// in that case, nearest close alternative is calculated from the successor. 
        /// </summary>
        public void AssignAlternativeBranchings()
        {
            // Reset first so that a repeated call keeps nothing from an earlier graph.
            for (int i = 0; i < activitiesCount; i++)
            {
                this.NearestOpenAlts[i] = -1;
                this.NearestCloseAlts[i] = -1;
            }

            // OrderOfVertices must hold a full topological order. In the forward pass, every
            // predecessor of a node is handled before the node passes its value on. The backward
            // pass mirrors this, starting from the sink. The two passes write different arrays, so
            // sharing one loop does not mix them. When a node has several predecessors, the one
            // latest in topological order writes its value last.
            for (int j = 0; j < activitiesCount; j++)
            {
                // nearest open alternatives
                int row = this.OrderOfVertices[j];
                AssignNearestOpenAltsToSuccessors(row);

                // nearest close alternatives
                row = this.OrderOfVertices[this.activitiesCount - j - 1];
                AssignNearestCloseAltToPredecessors(row);

            }

            // Open and close pair information is used for checking if resulting network is cross-border
            AssignOpenCloseAltPairs();
        }

        /// <summary>
        /// This method rearranges the temporal network topologically. If network cannot be 
        /// rearranged topologically - exception is thrown. Otherwise, topologies of original network 
        /// and new network are aligned.
        /// </summary>
        public void FindTopology()
        {
            // Kahn's algorithm, with the list used as a FIFO queue. Within each step nodes are
            // queued in ascending index order, so ties go to the lowest index. The results land in
            // TopologyNumbers and OrderOfVertices, which are inverses of each other.
            int noOfVisitedVertices = 0;
            int[] inDegree = new int[this.activitiesCount];
            bool[] explored = new bool[this.activitiesCount];
            List<int> queueOfVertices = new List<int>();

            CalculateInDegrees(inDegree, explored, queueOfVertices);

            while (queueOfVertices.Count > 0)
            {
                // Guards against numbering more nodes than exist or numbering a node twice. Both
                // end the search with the same exception type as a cycle.
                if (noOfVisitedVertices >= this.activitiesCount)
                    throw new FeasibleScheduleNotFoundException("Topology ordering cannot be found!");

                int currentVertex = queueOfVertices[0];

                if (this.TopologyNumbers[currentVertex] >= 0)
                    throw new FeasibleScheduleNotFoundException("Topology ordering cannot be found!\r\n"
                        + "There is a cycle containing node " + currentVertex + "!");

                queueOfVertices.RemoveAt(0);
                this.TopologyNumbers[currentVertex] = noOfVisitedVertices;
                this.OrderOfVertices[noOfVisitedVertices] = currentVertex;
                noOfVisitedVertices++;
                UpdateInDegrees(currentVertex, inDegree, explored, queueOfVertices);
            }

            // Nodes on a cycle never reach in-degree zero, so they are never queued and the count
            // falls short.
            if (noOfVisitedVertices != this.activitiesCount)
                throw new FeasibleScheduleNotFoundException("Topology ordering cannot be found!");
        }

        /// <summary>
        /// This method is able to fit any given graph so that its topology is aligned with discovered
        /// one - for example so that nodes have smaller indexes as they are further down the graph.
        /// </summary>
        public void OrderTopologically()
        {
            // Renumbers the nodes so that each id equals its old topological position: an edge i→j
            // becomes TopologyNumbers[i]→TopologyNumbers[j]. With TopologyNumbers = {2, 0, 1}, the
            // edge 1→0 becomes 0→2, and every edge afterwards runs from a lower to a higher id.
            // Only the edges and labels are renumbered; NearestOpenAlts, NearestCloseAlts and
            // AllAlternativeBorders keep the old ids.
            FindTopology();

            // Copies are needed because the second FindTopology overwrites both arrays.
            int[] oldTopologyNumbers = new int[this.activitiesCount];
            int[] oldTopologyOrder = new int[this.activitiesCount];

            for (int i = 0; i < activitiesCount; i++)
            {
                oldTopologyNumbers[i] = this.TopologyNumbers[i];
                oldTopologyOrder[i] = this.OrderOfVertices[i];
            }

            // precedences from the old graph are temporarily removed
            bool[,] oldPrecedences = RemoveAndStoreOldPrecedences();

            // precedences from the old graph are initialized in the new graph
            AddNewPrecedences(oldPrecedences, oldTopologyNumbers);

            // new topology is found
            FindTopology();

            // align labels with the new network
            ReorderLabels(oldTopologyOrder);
        }

        /// <summary>
        /// This method returns true if the current structure is nested or false if it is not.
        /// </summary>
        /// <returns>True if nested, otherwise false</returns>
        public bool IsNested()
        {
            // The reduction works on copies so that the network's own lists stay unchanged.
            List<int>[] nestedPredecessors = new List<int>[activitiesCount];
            List<int>[] nestedSuccessors = new List<int>[activitiesCount];
            // Holds the ids of nodes not yet removed, sorted so that ResolveNested reads the
            // survivors in id order.
            SortedList remainingNodes = new SortedList(activitiesCount);

            for (int i = 0; i < activitiesCount; i++)
            {
                nestedPredecessors[i] = new List<int>(this.predecessors[i]);
                nestedSuccessors[i] = new List<int>(this.successors[i]);
                remainingNodes.Add(i, i);
            }


            // initialize the sorted list of nodes that can be potentially removed
            SortedList queueOfNodes = InitializeQueueOfNodes(nestedPredecessors, nestedSuccessors);

            // graph will be nested only if all nodes are removed
            while (queueOfNodes.Count > 0)
            {
                // Each pass collapses one group of single-in, single-out nodes that share both
                // neighbours into a direct edge between those neighbours. The graph is nested only
                // if this can go on until no candidates are left.
                List<LexicographicalNode> nodesToRemove = FindSubsequenceToRemove(queueOfNodes,
                    nestedPredecessors, nestedSuccessors);

                // Candidates remain, but none forms a complete group, so the reduction is stuck.
                if (nodesToRemove.Count == 0)
                    return false;

                foreach (var node in nodesToRemove)
                {
                    queueOfNodes.Remove(node);
                    remainingNodes.Remove(node.Id);
                }

                UpdateQueueOfNodes(queueOfNodes, nodesToRemove,
                    nestedPredecessors, nestedSuccessors);
            }

            // A nested graph reduces to its source and sink joined by one edge.
            return ResolveNested(remainingNodes, nestedPredecessors, nestedSuccessors);
        }

        /// <summary>
        /// This method converts the nested temporal network into a format compliant with
        /// .instances files definitions.
        /// </summary>
        /// <returns>The string containing activity precedences and inLab / outLab information</returns>
        public string ToInstanceString()
        {
            // The output is the adjacency matrix as rows of space-separated 0/1 values, then the
            // in-label row, then the out-label row. The matrix already ends each row with CRLF, so
            // an empty line follows it. For two unlabelled nodes with the edge 0→1 the lines are
            // "0 1", "0 0", "", "0 0", "0 0".
            string stringPresentation = string.Empty;
            stringPresentation += GetPrecedencesString() + "\r\n";
            stringPresentation += GetLabelsString(this.InLabels) + "\r\n";
            stringPresentation += GetLabelsString(this.OutLabels) + "\r\n";
            return stringPresentation;
        }

        protected string GetPrecedencesString()
        {
            string precedenceString = string.Empty;

            for (int i = 0; i < this.activitiesCount; i++)
            {
                for (int j = 0; j < this.activitiesCount; j++)
                {
                    if (j > 0)
                        precedenceString += " ";

                    if (IsPrecedence(i, j))
                        precedenceString += "1";
                    else
                        precedenceString += "0";
                }
                precedenceString += "\r\n";
            }
            return precedenceString;
        }

        protected string GetLabelsString(bool[] labels)
        {
            string labelsString = string.Empty;

            // One 0/1 value per node, separated by single spaces with none at the end.
            for (int i = 0; i < this.activitiesCount; i++)
            {
                if (i > 0)
                    labelsString += " ";

                if (labels[i] == true)
                    labelsString += "1";
                else
                    labelsString += "0";
            }
            return labelsString;
        }

        /// <summary>
        /// Assigns nearest open alternatives to every successor activity of current node in graph
        /// </summary>
        /// <param name="nodeIndex"></param>
        protected void AssignNearestOpenAltsToSuccessors(int nodeIndex)
        {
            // Example: node 0 splits into 1 and 2, which join at 3. Nodes 1 and 2 get 0, and node
            // 3 gets NearestOpenAlts[0], which is -1 at the top level.
            int nearestOpenAlternative = -1;

            // if node has outLabel, then this node itself is open alternative for all of its successors
            if (this.OutLabels[nodeIndex] == true)
                nearestOpenAlternative = nodeIndex;
            else
                nearestOpenAlternative = this.NearestOpenAlts[nodeIndex];

            for (int j = 0; j < this.activitiesCount; j++)
            {
                if (IsPrecedence(nodeIndex, j))
                {
                    // if node has inLabel, then his successors belong to the 
                    // nearest open alternative of his predecessor
                    if (this.InLabels[j] == true)
                        this.NearestOpenAlts[j] = nearestOpenAlternative < 0 ? -1 : this.NearestOpenAlts[nearestOpenAlternative];
                    else
                        this.NearestOpenAlts[j] = nearestOpenAlternative;
                }
            }
        }

        /// <summary>
        /// Assigns nearest close alternative to all predecessors of current node in graph
        /// </summary>
        /// <param name="nodeIndex"></param>
        protected void AssignNearestCloseAltToPredecessors(int nodeIndex)
        {
            // Mirror image of the open pass. In the same split/join graph, nodes 1 and 2 get 3 as
            // their nearest close alternative, and node 0 gets NearestCloseAlts[3].
            int nearestCloseAlternative = -1;

            // if node has inLabel, then this node itself is close alternative for all of its predecessors
            if (this.InLabels[nodeIndex] == true)
                nearestCloseAlternative = nodeIndex;
            else
                nearestCloseAlternative = this.NearestCloseAlts[nodeIndex];

            for (int j = 0; j < this.activitiesCount; j++)
            {
                if (IsPrecedence(j, nodeIndex))
                {
                    // if node has outLabel, then his predecessors belong to the 
                    // nearest close alternative of his successor
                    if (this.OutLabels[j] == true)
                        this.NearestCloseAlts[j] = nearestCloseAlternative < 0 ? -1 : this.NearestCloseAlts[nearestCloseAlternative];
                    else
                        this.NearestCloseAlts[j] = nearestCloseAlternative;
                }
            }
        }

        /// <summary>
        /// This method assigns information about the start and end nodes of every alternative openned in
        /// current nested temporal network. It is essential for cross-border crossover.
        /// </summary>
        protected void AssignOpenCloseAltPairs()
        {

            // One pair {opening node, closing node} is made per out-labelled node. The closing
            // node is read from the successors' NearestCloseAlts, with the highest-indexed
            // successor writing last. It stays -1 for a node without successors. In the split/join
            // example the pair is {0, 3}. This needs the close pass to have run first.
            List<int[]> allAlternativeBorders = new List<int[]>();

            for (int i = 0; i < this.activitiesCount; i++)
            {
                if (this.OutLabels[i] == true)
                {
                    int closeAlternative = -1;

                    for (int j = 0; j < this.activitiesCount; j++)
                    {
                        if (IsPrecedence(i, j))
                            closeAlternative = this.NearestCloseAlts[j];
                    }

                    int[] alternativeBorders = new int[2] { i, closeAlternative };
                    allAlternativeBorders.Add(alternativeBorders);
                }
            }

            this.AllAlternativeBorders = allAlternativeBorders.ToArray();
        }

        /// <summary>
        /// This method calculates the indegree numbers for every node as well as mark which node
        /// is a start node for graph with one outdegree.
        /// </summary>
        /// <param name="inDegree">Integer array containing indegree numbers for every node</param>
        /// <param name="explored">Boolean array containing an information if node is already explored</param>
        /// <param name="queue">Queue that contains nodes that need to be observed</param>
        protected void CalculateInDegrees(int[] inDegree, bool[] explored, List<int> queue)
        {
            // Also resets the topology arrays, so the repeat check in FindTopology starts from -1
            // everywhere.
            for (int i = 0; i < this.activitiesCount; i++)
            {
                inDegree[i] = 0;
                this.TopologyNumbers[i] = -1;
                this.OrderOfVertices[i] = -1;
            }
            for (int j = 0; j < this.activitiesCount; j++)
            {
                for (int k = 0; k < this.activitiesCount; k++)
                {
                    // IsPrecedence is a yes/no test, so a duplicated edge counts once here and is
                    // released once in UpdateInDegrees.
                    if (IsPrecedence(k, j))
                        inDegree[j]++;
                }
                if (inDegree[j] == 0)
                {
                    queue.Add(j);
                    explored[j] = true;
                }
            }
        }

        /// <summary>
        /// This method is in charge of updating indegree numbers of successors for a given node.
        /// </summary>
        /// <param name="nodeIndex">The vertex which indegree numbers are added to its successors</param>
        /// <param name="inDegree">Integer array containing indegree numbers for every node</param>
        /// <param name="explored">Boolean array containing an information if node is already explored</param>
        /// <param name="queue">Queue that contains nodes that need to be observed</param>
        protected void UpdateInDegrees(int nodeIndex, int[] inDegree, bool[] explored, List<int> queue)
        {
            for (int j = 0; j < this.activitiesCount; j++)
            {
                if (IsPrecedence(nodeIndex, j))
                    inDegree[j]--;
                // Every node is tested, not just successors; the explored flag keeps a node from
                // being queued twice.
                if (inDegree[j] == 0 && explored[j] == false)
                {
                    queue.Add(j);
                    explored[j] = true;
                }
            }
        }

        /// <summary>
        /// This method is clearing the set of precedences in temporal network after saving it. 
        /// </summary>
        /// <returns>Boolean matrix which indicates for given i and j is there a precedence
        /// between activity i and j</returns>
        protected bool[,] RemoveAndStoreOldPrecedences()
        {
            bool[,] oldPrecedences = new bool[this.activitiesCount, this.activitiesCount];

            for (int i = 0; i < this.activitiesCount; i++)
            {
                for (int j = 0; j < this.activitiesCount; j++)
                {
                    if (IsPrecedence(i, j))
                    {
                        oldPrecedences[i, j] = true;
                        // Removing during the scan is fine because the loops walk indices, not the
                        // lists being changed.
                        RemovePrecedence(i, j);
                    }
                }
            }

            return oldPrecedences;
        }

        /// <summary>
        /// This method is sorting precedence set in order ot match a new topology.
        /// </summary>
        /// <param name="oldPrecedences">Boolean matrix which indicates for given i and j is there a precedence
        /// between activity i and j. Activities are indexed based on old topology.</param>
        /// <param name="oldTopologyNumbers">Integer array containing activity numbers based on old temporal network</param>
        protected void AddNewPrecedences(bool[,] oldPrecedences, int[] oldTopologyNumbers)
        {
            // precedences from the old graph are initialized in the new graph
            for (int i = 0; i < this.activitiesCount; i++)
            {
                for (int j = 0; j < this.activitiesCount; j++)
                {
                    if (oldPrecedences[i, j] == true)
                    {
                        // Old node i becomes node oldTopologyNumbers[i] in the new graph.
                        AddPrecedence(oldTopologyNumbers[i], oldTopologyNumbers[j]);
                    }
                }
            }
        }

        /// <summary>
        /// This method reorders inLabels and outLabels in order to match the new topology.
        /// </summary>
        /// <param name="oldTopologyOrder">The array of activity numbers in the old graph - indicating
        /// which activity is on 0th, 1st, 2nd... position in topology.</param>
        protected void ReorderLabels(int[] oldTopologyOrder)
        {
            bool[] oldInLabel = new bool[activitiesCount];
            bool[] oldOutLabel = new bool[activitiesCount];

            for (int j = 0; j < activitiesCount; j++)
            {
                oldInLabel[j] = this.InLabels[j];
                oldOutLabel[j] = this.OutLabels[j];
                this.InLabels[j] = false;
                this.OutLabels[j] = false;
            }

            for (int j = 0; j < activitiesCount; j++)
            {
                // New node j is the node that stood at position j of the old order, so it takes
                // that node's labels.
                this.InLabels[j] = oldInLabel[oldTopologyOrder[j]];
                this.OutLabels[j] = oldOutLabel[oldTopologyOrder[j]];
            }
        }

        /// <summary>
        /// This method is initializing the queue of nodes in a given graph. It adds nodes that have
        /// only one predecessor and one successor to the sorted queue.
        /// </summary>
        /// <param name="nestedPredecessors">The list of predecessor ids corresponding to current NTN</param>
        /// <param name="nestedSuccessors">The list of successor ids corresponding to current NTN</param>
        /// <returns>Sorted queue containing nodes that have one predecessor and one successor</returns>
        protected SortedList InitializeQueueOfNodes(List<int>[] nestedPredecessors, List<int>[] nestedSuccessors)
        {
            // Represents the "queue" of nodes that are potentially removed in next steps.
            SortedList queueOfNodes = new SortedList(
                new Dictionary<LexicographicalNode, int>((int)Math.Ceiling((double)activitiesCount / 2)),
                new LexicographicalComparer());

            // The dictionary is empty, so the sorted list starts empty and orders its keys with
            // LexicographicalComparer. Only nodes with one predecessor and one successor qualify,
            // so a node without predecessors or without successors never enters the queue.
            for (int i = 0; i < this.activitiesCount; i++)
            {
                if (nestedPredecessors[i].Count == 1 && nestedSuccessors[i].Count == 1)
                {
                    // Represent each node by a structure with information about preceding nodes. 
                    // This structure is then used for sorting the nodes lexicographically.
                    queueOfNodes.Add(new LexicographicalNode(i, nestedPredecessors[i][0], nestedSuccessors[i][0]),
                        new LexicographicalNode(i, nestedPredecessors[i][0], nestedSuccessors[i][0]));
                }
            }

            return queueOfNodes;
        }

        /// <summary>
        /// This method finds the subsequence of nodes (properly nested alternatives) that should be removed
        /// from current sorted queue and replaced with one successor node. That is eventually led to 
        /// progression and removal of all nodes from the queue, proving that original NTN is in fact
        /// properly nested - therefore, nested.
        /// </summary>
        /// <param name="queueOfNodes">The sorted queue of nodes that are potentially removed</param>
        /// <param name="nestedPredecessors">The list of predecessor ids corresponding to current NTN</param>
        /// <param name="nestedSuccessors">The list of successor ids corresponding to current NTN</param>
        /// <returns>List of nodes that should be removed from the sorted queue in order to proceed"</returns>
        protected List<LexicographicalNode> FindSubsequenceToRemove(SortedList queueOfNodes,
            List<int>[] nestedPredecessors, List<int>[] nestedSuccessors)
        {
            // Subsequence to remove is the list of nodes with same predecessor and successor. 
            // It is defined with its lower bound and upper bound in the queue.
            int lengthOfQueue = queueOfNodes.Count;
            List<LexicographicalNode> nodesToRemove = new List<LexicographicalNode>(lengthOfQueue);
            // Scans the sorted queue for the first run of nodes sharing both neighbours. The run
            // must cover every successor of that predecessor or every predecessor of that
            // successor. With nodes 1 and 2 both between 0 and 3, and no other successor of 0, the
            // run {1, 2} is returned. A failing run is dropped and collection restarts with the
            // next run; if none passes, the result is empty. The queue must not be empty.
            LexicographicalNode previousNode = (LexicographicalNode)queueOfNodes.GetByIndex(0);
            int currentPredecessor = previousNode.PredecessorId;
            int currentSuccessor = previousNode.SuccessorId;

            for (int i = 0; i < lengthOfQueue; i++)
            {
                LexicographicalNode currentNode = (LexicographicalNode)queueOfNodes.GetByIndex(i);

                // Subsequence of nodes that need to be removed is found.
                if (IsSubsequenceFound(nestedPredecessors, nestedSuccessors, nodesToRemove, currentNode,
                    currentPredecessor, currentSuccessor))
                    break;

                nodesToRemove.Add(currentNode);
                currentPredecessor = currentNode.PredecessorId;
                currentSuccessor = currentNode.SuccessorId;

                // The last run has no following node to end it, so it is tested here.
                if (i == (lengthOfQueue - 1) && IsSubsequenceConditionSatisfied(
                    nestedPredecessors, nestedSuccessors, nodesToRemove, currentPredecessor, currentSuccessor))
                    break;

                previousNode = currentNode;
            }

            // This is not a cross-border case - precedence and/or successors outside 
            // alternatives are forbidden!
            if (nodesToRemove.Count > 1 && (OutLabels[currentPredecessor] != InLabels[currentSuccessor]))
                nodesToRemove.Clear();

            // A single node is a plain series step and is always accepted. A group of two or more
            // is kept only if the predecessor's out-label matches the successor's in-label.
            return nodesToRemove;
        }

        protected bool IsSubsequenceFound(List<int>[] nestedPredecessors, List<int>[] nestedSuccessors,
            List<LexicographicalNode> nodesToRemove, LexicographicalNode currentNode,
            int commonPredecessorId, int commonSuccessorId)
        {
            // True when the current node starts a new run and the run collected so far passes the
            // test.
            return ((currentNode.PredecessorId != commonPredecessorId || currentNode.SuccessorId != commonSuccessorId)
                            && IsSubsequenceConditionSatisfied(nestedPredecessors, nestedSuccessors,
                            nodesToRemove, commonPredecessorId, commonSuccessorId));
        }

        protected bool IsSubsequenceConditionSatisfied(List<int>[] nestedPredecessors, List<int>[] nestedSuccessors,
            List<LexicographicalNode> nodesToRemove, int commonPredecessorId, int commonSuccessorId)
        {
            // A failing test also clears nodesToRemove, which starts a new run in the caller.
            if (nestedSuccessors[commonPredecessorId].Count == nodesToRemove.Count ||
                nestedPredecessors[commonSuccessorId].Count == nodesToRemove.Count)
            {
                return true;
            }
            else
            {
                nodesToRemove.Clear();
                return false;
            }
        }

        /// <summary>
        /// This method updates the queue of nodes after the previous set of nodes is removed.
        /// </summary>
        /// <param name="queueOfNodes">THe queue of nodes that needs to be updated</param>
        /// <param name="nodesToRemove">The set of nodes that needs to be removed from the queue</param>
        /// <param name="nestedPredecessors">The list of predecessor ids corresponding to current NTN</param>
        /// <param name="nestedSuccessors">The list of successor ids corresponding to current NTN</param>
        protected void UpdateQueueOfNodes(SortedList queueOfNodes, List<LexicographicalNode> nodesToRemove,
            List<int>[] nestedPredecessors, List<int>[] nestedSuccessors)
        {
            // Removing the nested activities from the predecessors and successors list
            // in all remained activities.
            int currentPredecessor = nodesToRemove[0].PredecessorId;
            // nodesToRemove is non-empty here because IsNested stops on an empty result, and all
            // its nodes share this predecessor and successor.
            int currentSuccessor = nodesToRemove[0].SuccessorId;

            foreach (var node in nodesToRemove)
            {
                nestedSuccessors[currentPredecessor].Remove(node.Id);
                nestedPredecessors[currentSuccessor].Remove(node.Id);
            }

            // The removed group is replaced by a direct edge. The predecessor and successor may
            // now have exactly one neighbour on each side.
            nestedSuccessors[currentPredecessor].Add(currentSuccessor);
            nestedPredecessors[currentSuccessor].Add(currentPredecessor);

            // Checking if predecessor has single predecessor and successor
            if (nestedPredecessors[currentPredecessor].Count > 0)
            {
                LexicographicalNode newPredecessor = new LexicographicalNode(currentPredecessor,
                    nestedPredecessors[currentPredecessor][0], nodesToRemove[0].Id);
                // The old queue key named the first removed node as successor, and removing an
                // absent key does nothing. The node is re-added with its new successor only if it
                // now has exactly one predecessor and one successor.
                queueOfNodes.Remove(newPredecessor);
                newPredecessor.SuccessorId = nestedSuccessors[currentPredecessor][0];
                if (nestedPredecessors[currentPredecessor].Count == 1 &&
                    nestedSuccessors[currentPredecessor].Count == 1)
                {
                    queueOfNodes.Add(newPredecessor, newPredecessor);
                }
            }

            // Checking if successor has single predecessor and successor
            if (nestedSuccessors[currentSuccessor].Count > 0)
            {
                LexicographicalNode newSuccessor = new LexicographicalNode(currentSuccessor,
                    nodesToRemove[0].Id, nestedSuccessors[currentSuccessor][0]);
                // Same for the successor, whose old key named the first removed node as its
                // predecessor.
                queueOfNodes.Remove(newSuccessor);
                newSuccessor.PredecessorId = nestedPredecessors[currentSuccessor][0];
                if (nestedPredecessors[currentSuccessor].Count == 1 &&
                    nestedSuccessors[currentSuccessor].Count == 1)
                {
                    queueOfNodes.Add(newSuccessor, newSuccessor);
                }
            }
        }

        /// <summary>
        /// This method is in charge of verifying that graph will be nested only in a case if only two
        /// activities that represents input and output for particular cross-border subgraph remain 
        /// unnested.
        /// </summary>
        /// <param name="remainingNodes">Containg the remaining node ids that are unnested</param>
        /// <param name="nestedPredecessors">The list of predecessor ids corresponding to current cross-border
        /// subgraph</param>
        /// <param name="nestedSuccessors">The list of successor ids corresponding to current cross-border
        /// subgraph</param>
        /// <returns>True if graph is nested, otherwise false</returns>
        protected bool ResolveNested(SortedList remainingNodes, List<int>[] nestedPredecessors,
            List<int>[] nestedSuccessors)
        {
            // Exactly two nodes may be left. remainingNodes is ordered by id, so the lower id must
            // have the higher as its first successor, and the higher must have the lower as its
            // first predecessor.
            if (remainingNodes.Count != 2)
                return false;

            int firstNode = (int)remainingNodes.GetByIndex(0);
            int secondNode = (int)remainingNodes.GetByIndex(1);

            if (nestedSuccessors[firstNode][0] == secondNode &&
                nestedPredecessors[secondNode][0] == firstNode)
                return true;
            else
                return false;
        }

        #endregion
    }
}
