/*
 * Static helpers for integer and boolean matrices: element-by-element copies of one- and
 * two-dimensional arrays, arrays filled with one value, a Warshall transitive closure, a Floyd
 * shortest-path relaxation that can run over a chosen subset of vertex indices, and a
 * label-correcting single-source search that throws ApplicationException when it meets a cycle.
 * All three Floyd overloads end in the void worker, which calls TryToShortenPaths once for every
 * intermediate and start pair. The maxValue argument bounds which entries are treated as arcs.
 * Two-dimensional arrays are treated as square and sized by their first dimension.
 */
using System;
using System.Collections.Generic;

namespace SchedulingWithAlternatives
{
    class AuxiliaryMethods
    {
        /***
         * Deep copies (clones) the array passed to the method
         **/
        public static int[] CloneIntArray(int[] originalArray)
        {
            // A null input comes back as null instead of raising an exception.
            if (originalArray == null)
            {
                return null;
            }

            int[] result = new int[originalArray.Length];
            for (int i = 0; i < originalArray.Length; i++)
            {
                result[i] = originalArray[i];
            }
            return result;
        }
        /***
         * Deep copies (clones) the array passed to the method
         **/
        public static int[,] CloneIntArray(int[,] originalArray)
        {
            if (originalArray == null)
            {
                return null;
            }
            // Only GetLength(0) is read and it sizes both dimensions, so the input is expected to
            // be square.
            int numberOfVertices = originalArray.GetLength(0);
            int[,] result = new int[numberOfVertices, numberOfVertices];
            for (int i = 0; i < numberOfVertices; i++)
            {
                for (int j = 0; j < numberOfVertices; j++)
                {
                    result[i, j] = originalArray[i, j];
                }
            }
            return result;
        }
        
        public static bool[,] CloneBoolArray(bool[,] originalArray)
        {
            if (originalArray == null)
            {
                return null;
            }
            // Same square assumption as the integer copy: the first dimension sizes both.
            int numberOfVertices = originalArray.GetLength(0);
            bool[,] result = new bool[numberOfVertices, numberOfVertices];
            for (int i = 0; i < numberOfVertices; i++)
            {
                for (int j = 0; j < numberOfVertices; j++)
                {
                    result[i, j] = originalArray[i, j];
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a size-by-size matrix with every cell set to defaultValue; a size of 0 gives an
        /// empty 0×0 array.
        /// </summary>
        public static int[,] InitializeIntTwoDimensionalArray(int size, int defaultValue)
        {
            int[,] array = new int[size, size];
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    array[i, j] = defaultValue;
                }
            }
            return array;
        }

        public static int[] InitializeIntArray(int size, int defaultValue)
        {
            int[] array = new int[size];
            for (int i = 0; i < size; i++)
            {
                array[i] = defaultValue;
            }
            return array;
        }
        /***
         * Performs the transitive closure of the boolean matrix passed using Warshall's algorithm
         **/
        public static bool[,] FloydWarshall(bool[,] matrix)
        {
            int maxIndex = matrix.GetLength(0); // = matrix.GerLength(1)
            // The closure is built on a copy, so the caller's matrix is left unchanged.
            bool[,] result = CloneBoolArray(matrix);
            // After pass k, result[i,j] is true when j is reachable from i through intermediates
            // among 0..k. Example: with arcs 0→1 and 1→2, pass k = 1 sets result[0,2].
            for (int k = 0; k < maxIndex; k++)
            {
                for (int i = 0; i < maxIndex; i++)
                {
                    for (int j = 0; j < maxIndex; j++)
                    {
                        result[i, j] = result[i, j] || (result[i, k] && result[k, j]);
                    }
                }
            }
            return result;
        }
        /***
         * Performs the shortest paths search using a corresponding Floyd's algorithm version
         **/
        public static int[,] Floyd(int[,] matrix, int maxValue, bool useReferenceMatrix = false)
        {
            int maxIndex = matrix.GetLength(0); // = matrix.GerLength(1)
            int[,] result;
            // With useReferenceMatrix set, the caller's matrix is relaxed in place and also
            // returned; otherwise a copy is relaxed and the input is left alone.
            if (!useReferenceMatrix)
            {
                result = AuxiliaryMethods.CloneIntArray(matrix);
            }
            else
            {
                result = matrix;
            }
            // Every vertex 0..n-1 acts as both intermediate and start, which gives the full
            // all-pairs search.
            int[] indices = new int[result.GetLength(0)];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = i;
            }

            Floyd(result, indices, maxValue);

            return result;
        }
        /***
         * Performs the shortest paths search using a corresponding Floyd's algorithm version
         **/
        public static int[,] Floyd(
            int[,] matrix,
            int[] matrixIndices,
            int maxValue,
            bool useReferenceMatrix,
            int[] secondActivityIndices = null)
        {
            int[,] result;
            // Same copy-or-in-place choice as the other overload.
            if (!useReferenceMatrix)
            {
                result = AuxiliaryMethods.CloneIntArray(matrix);
            }
            else
            {
                result = matrix;
            }
            // matrixIndices picks the intermediate and start vertices, and secondActivityIndices
            // (when given) picks the end vertices, so only the cells in those rows and columns can
            // change.
            Floyd(result, matrixIndices, maxValue, secondActivityIndices);

            return result;
        }
        /***
         * Performs the shortest paths search using a corresponding Floyd's algorithm version
         **/
        public static void Floyd(
            int[,] matrix,
            int[] matrixIndices,
            int maxValue,
            int[] secondActivityIndices = null)
        {
            int numberOfIndices = matrixIndices.Length;
            // change the matrix with Dijkstra-Floyd algorithm of the all shortest paths search
            for (int mid = 0; mid < numberOfIndices; mid++)
            {
                // The intermediate loop is the outermost one, as Floyd's method requires: paths
                // through earlier intermediates are settled before the next intermediate is tried.
                int middleIndex = matrixIndices[mid];
                for (int start = 0; start < numberOfIndices; start++)
                {
                    int startIndex = matrixIndices[start];
                    // A start vertex is extended through the middle vertex only when its entry to
                    // that vertex is at most maxValue and it is not the middle vertex itself.
                    if (matrix[startIndex, middleIndex] <= maxValue && startIndex != middleIndex)
                    {
                        TryToShortenPaths(matrix, startIndex, middleIndex, maxValue, secondActivityIndices);
                    }
                }
            }
        }
        /***
         * Performs the shortest paths search iddentifying negative cycles 
         * using a corresponding Label-correcting (Ballman-Ford) algorithm
         ***/
        public static int[] LabelCorrecting(
            int[,] matrix,
            int source,
            int maxValue)
        {
            int numberOfIndices = matrix.GetLength(0);
            // Every label starts at maxValue and counts as unreached; the source alone starts at
            // 0.
            int[] labels = InitializeIntArray(numberOfIndices, maxValue);
            // numbersOfArcs[v] counts the arcs on the path that produced v's current label. A
            // simple path has at most n-1 arcs, so a count of n means a vertex repeats, and that
            // is reported as a cycle.
            int[] numbersOfArcs = new int[numberOfIndices];
            labels[source] = 0;
            HashSet<int> vertices = new HashSet<int>();
            vertices.Add(source);
            while(vertices.Count > 0)
            {
                // The set serves as the work list. Each round takes whatever element the
                // enumerator yields first, relaxes every arc out of it, and removes it afterwards.
                // HashSet enumeration order is not specified, so vertices are not handled first-in
                // first-out.
                IEnumerator<int> enumerator = vertices.GetEnumerator();
                enumerator.MoveNext();
                int startIndex = enumerator.Current;
                for (int end = 0; end < numberOfIndices; end++)
                {
                    // Relaxation step. Example: labels[start] = 2, arc weight 3, labels[end] = 10
                    // gives a new label of 5, with one more arc than start's path.
                    if (labels[end] > labels[startIndex] + matrix[startIndex, end])
                    {
                        labels[end] = labels[startIndex] + matrix[startIndex, end];
                        numbersOfArcs[end] = numbersOfArcs[startIndex] + 1;
                        if (numbersOfArcs[end] >= numberOfIndices)
                        {
                            throw new ApplicationException("There is a cycle in the schedule!");
                        }
                        // A vertex whose label improves goes back on the work list so its own arcs
                        // are relaxed again; the set holds at most one copy of it.
                        if (!vertices.Contains(end))
                        {
                            vertices.Add(end);
                        }
                    }
                }
                // A negative label at the source means some path came back to it with a negative
                // total length.
                if (labels[source] < 0)
                {
                    throw new ApplicationException("There is a cycle in the schedule!");
                }
                // The vertex is removed only after all of its outgoing arcs have been relaxed.
                vertices.Remove(startIndex);
            }
            // On success, labels hold the shortest distances from the source, and unreached
            // vertices keep maxValue.
            return labels;
        }

        public static string GetInstanceNameString(int instanceNumber, int numberOfDigits)
        {
            // Example: instanceNumber 7 with numberOfDigits 3 gives "Instance007". A number
            // already longer than numberOfDigits is left unpadded.
            return "Instance" + instanceNumber.ToString().PadLeft(numberOfDigits, '0');
        }

        // Helper methods
        protected static void TryToShortenPaths(
            int[,] shortestPathsMatrix,
            int firstIndex,
            int middleIndex,
            int maxValue,
            int[] secondActivityIndices = null)
        {
            // Without an explicit list, every column 0..n-1 is a candidate end vertex; this list
            // is rebuilt on each call.
            if (secondActivityIndices == null)
            {
                int numOfActivities = shortestPathsMatrix.GetLength(0);
                secondActivityIndices = new int[numOfActivities];
                for (int i = 0; i < secondActivityIndices.Length; i++)
                {
                    secondActivityIndices[i] = i;
                }
            }

            int numberOfIndices = secondActivityIndices.Length;
            for (int end = 0; end < numberOfIndices; end++)
            {
                int endIndex = secondActivityIndices[end];
                // The middle→end entry must be below maxValue, so unreachable entries are never
                // carried forward. start→end is then replaced only when going through the middle
                // vertex is strictly shorter. Example: 10 > 3 + 4 sets the entry to 7.
                if (shortestPathsMatrix[middleIndex, endIndex] < maxValue &&
                    shortestPathsMatrix[firstIndex, endIndex] > shortestPathsMatrix[firstIndex, middleIndex] + shortestPathsMatrix[middleIndex, endIndex])
                {
                    shortestPathsMatrix[firstIndex, endIndex] = shortestPathsMatrix[firstIndex, middleIndex] + shortestPathsMatrix[middleIndex, endIndex];
                }
            }
        }
    }
}
