using System;
using System.Runtime.InteropServices;

namespace Pue515Tester
{
    /// <summary>
    /// Tworzy strukturę ze wszystkimi informacjami wartości i statusu
    /// </summary>
    public struct measurement_st
    {

        /// <summary>
        /// Marshalled from native char* fields. PtrToStructure copies them into managed strings.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string Brutto;
        [MarshalAs(UnmanagedType.LPStr)]
        public string Netto;
        [MarshalAs(UnmanagedType.LPStr)]
        public string Tare;
        /// <summary>
        /// Unit is an integer that can be read against the Unit enum order.
        /// </summary>
        public int Unit;
        public int Flags;
    }
}
