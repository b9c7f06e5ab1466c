/*
 * Filled by get_inputs_outputs; Waga.przyciski returns its InputsState.
 */
namespace Pue515Tester
{
    public struct IOStates
    {
        public int InputsState;
        public int InputsOrState;
        public int InputsAndState;
        public int Outputsstate;
    }
}
