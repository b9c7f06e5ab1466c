namespace Pue515Tester
{
    /// <summary>
    /// Stan wagi
    /// </summary>
    public enum modes
    {

        /// <summary>
        /// Implicit values from 0 in declaration order; reordering changes the numbers.
        /// </summary>
        Start_zeroing,    //Wykrywanie zera
        Zeroing,          //Zerowanie
        Tarring,          //Tarowanie
        Start_mass_setting,//Ustawianie masy
        Calib_coeff_calc, //Wyliczanie nowych skalibrowanych parametrów
        Static_weighting  //Ważenie statyczne
    }
}
