namespace Pue515Tester
{
    /// <summary> 
    /// Określenie działki wagi
    /// </summary> 
    public enum e_dzialka_d
    {
        /// <summary>
        /// Implicit values 0 to 2 with an end marker (3) that is a count, not a division.
        /// </summary>
        DZIALKA_D1,
        DZIALKA_D2,
        DZIALKA_D3,
        DZIALKA_END
    }
}
