/*
 * Wraps System.Random to give integers from inclusive ranges, seeded once at construction from the
 * tick count plus the given seed.
 */
using System;

namespace SchedulingWithAlternatives.ProblemHandlers
{
    class RandomGenerator
    {
        public readonly int Seed;
        protected Random randomVector;

        public RandomGenerator(int seed)
        {
            Seed = seed;
            GenerateNewVector();
        }

        /// <summary>
        /// Next excludes its upper bound, hence max + 1, so GetRandom(1, 3) gives 1, 2 or 3; equal
        /// bounds return min without drawing.
        /// </summary>
        public int GetRandom(int min, int max)
        {
            if (min > max)
            {
                throw new Exception("Min value is greater than max value");
            }

            if (min == max)
            {
                return min;
            }

            int r = this.randomVector.Next(min, max + 1);
            if (r > max)
            {
                r = max;
            }
            
            return r;
        }

        /// <summary>
        /// Follows the same rules per element; with equal bounds, all n values are min and nothing
        /// is drawn.
        /// </summary>
        public int[] GetRandomArray(int min, int max, int n)
        {
            var r = new int[n];

            if (min > max)
            {
                throw new Exception("Min value is greater than max value");
            }

            if (min == max)
            {
                for (int i = 0; i < n; i++)
                {
                    r[i] = min;
                }
                return r;
            }

            for (int i = 0; i < n; i++)
            {
                int v = this.randomVector.Next(min, max + 1);
                if (v > max)
                {
                    v = max;
                }
                
                r[i] = v;
            }
            return r;
        }

        protected void GenerateNewVector()
        {
            // Adding the tick count means the same Seed gives different sequences when constructed
            // at different tick counts.
            int s = Environment.TickCount % Int32.MaxValue + this.Seed;
            this.randomVector = new Random(s);
        }
    }
}
