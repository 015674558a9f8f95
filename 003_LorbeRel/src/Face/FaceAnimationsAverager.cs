/*
 * Keeps a sliding window of recent animation value lists and exposes their element-wise mean. Each
 * Update appends a sample, trims the window to the newest AverageRate entries, then recomputes
 * Animations in place. Reset collapses the result to the newest sample and empties the window.
 */
using System.Collections.Generic;
using System.Linq;

namespace LorbeRel.Face
{
    public class FaceAnimationsAverager
    {
        public List<float> Animations { get; private set; }
        private List<List<float>> _averageList = new List<List<float>>();

        /// <summary>
        /// Window size: with 10, the 11th Update drops the oldest sample, so the mean covers
        /// samples 2 to 11.
        /// </summary>
        public int AverageRate = 10;
        public FaceAnimationsAverager()
        {
        }

        public void Update(List<float> animations)
        {
            _averageList.Add(animations);
            Verify();
            Average();
        }

        private void Verify()
        {
            if (_averageList.Count > AverageRate)
            {
                _averageList = _averageList.GetRange(_averageList.Count - AverageRate, AverageRate);
            }
        }
        
        private void Average()
        {
            if(_averageList.Count == 0) { return; }
            
            // Element count comes from the oldest sample in the window, and every other sample is
            // indexed up to that length.
            int averageCount = _averageList[0].Count;
            if (Animations == null)
            {
                Animations = new List<float>();
                for (int index = 0; index < averageCount; index++)
                {
                    Animations.Add(0);
                }
            }
            for (int i = 0; i < averageCount; i++)
            {
                // Mean of position i across the window, e.g. 0.2, 0.4 and 0.6 give 0.4.
                Animations[i] = _averageList.Average(animations => animations[i]);
            }
        }

        public void Reset()
        {
            if (_averageList.Count > 0)
            {
                // After Reset the next Update starts a new window holding one sample.
                Animations = _averageList.Last();
            }
            _averageList.Clear();
        }
    }
}
