namespace Pue515Tester
{
    /// <summary>
    /// Values are explicit and must match those reported by get_dosage_status.
    /// </summary>
    public enum DosageStatus
    {
        STATUS_DOSE_STOP = 0,				  //zatrzymany
        STATUS_DOSE_DOSE = 1,				  //w trakcie dozowania
        STATUS_DOSE_BREAK = 2,                //wstrzymanie
        STATUS_DOSE_END = 3,                  // koniec
        STATUS_DOSE_ERROR = -2,               //błąd
    }
}
