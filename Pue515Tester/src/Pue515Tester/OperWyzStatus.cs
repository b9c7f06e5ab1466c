namespace Pue515Tester
{
    /// <summary>
    /// Odczytanie statusu operacji
    /// </summary>
    public enum OperWyzStatus
    {
        /// <summary>
        /// Values must equal the codes returned by get_operation_status.
        /// </summary>
        OPER_WYZN_ZAKONCZONY_POPRAWNIE = 0,     //zakonczony
        OPER_WYZN_TRWA = 1,                      //trwa
        OPER_WYZN_PRZEKROCZONY_ZAKRES = 2,       //przekroczony zakres
        OPER_WYZN_PRZEKROCZONY_CZAS = 3,         //przekroczony czas
        OPER_WYZN_PRZERWANY = 4,                 //przerwany
        OPER_WYZN_CZEKA_NA_DANE = 5,             //czeka na dane wejściowe
    }
}
