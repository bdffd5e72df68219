using System;

namespace PqcCommandLineUtility
{
    public static class MathUtil
    {

        // return true if difference between the 2 floats is < smalles amount that a float can represent.
        //
        public static bool equalWithinEpsilon(float a, float b)
        {
            bool retval = false;

            float diff = Math.Abs(a - b);
            if (diff < float.Epsilon)
            {
                retval = true;
            }

            return (retval);
        }
    }


}
