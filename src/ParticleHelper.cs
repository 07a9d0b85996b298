/*
 * Produces random particle values: Random returns baseValue plus a uniform value from randMin up
 * to randMax, so min -1, max 1 and base 5 give a result in [4, 6).
 */
using System;

namespace Piratfisk
{
    struct RandomData
    {
        public float randMin;
        public float randMax;
        public float baseValue;
        public RandomData(float min, float max, float baseV) { randMin = min; randMax = max; baseValue = baseV; }
    }

    class ParticleHelper
    {
        private static Random s_generator = new Random();

        public static float Random(RandomData data)
        {
            float rand = (float)s_generator.NextDouble();
            return data.baseValue + (data.randMin + (data.randMax - data.randMin) * rand);
        }
    }
}
