/*
 * Connection settings copied from set_com_conf's result; Waga passes them by reference to each
 * call.
 */
using System.Runtime.InteropServices;

namespace Pue515Tester
{
    public struct com_conf_st
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string IP;
        public int Adres;
        public int TimeOut;
        public int Repeat;
    }
}
