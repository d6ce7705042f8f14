/*
 * Tracks the mean of a stream of values without storing them. The second constructor resumes from
 * a saved mean and count.
 */
using UnityEngine;

namespace MivoNor.Utils
{
    public class RunningAverage
    {
        private float currentMean;
        private int n;

        public float Average { get { return currentMean; } }
        public float N { get { return n; } }

        public RunningAverage()
        {
            currentMean = 0;
            n = 0;
        }

        public RunningAverage(float average, int n)
        {
            this.currentMean = average;
            this.n = n;
        }

        public void AddValue(float value)
        {
            n += 1;
            // Example: after one value of 4 the mean is 4; adding 8 gives 4 + (8 - 4) / 2 = 6.
            currentMean += (value - currentMean) / n;
        }
    }
}
