/*
 * Holds one dosage channel's settings, passed by reference to set_dosage_params and
 * get_dosage_params.
 */
namespace Pue515Tester
{
        public struct DosageParams
        {
            public int DosageNo;
            public int DoageType;
            public float FastThreshold;
            public int FastOutputsMask;
            public float SlowThreshold; 
            public int SlowOutputsMask;
    }
}
