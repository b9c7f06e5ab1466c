/*
 * Wraps the native client for one scale: the constructor builds the connection config once and
 * keeps a managed copy, which every method passes by reference to the native calls. waganetto and
 * wagabrutto fetch a measurement, copy one weight string out and free the native measurement;
 * taruj and zeruj send their command and drop its status code; przyciski returns the raw input
 * bitmask.
 */
using System;

namespace Pue515Tester
{
    class Waga
    {
        private com_conf_st mConfSt;
        public Waga(string ip)
        {
            // Address 1, timeout 100 and 3 repeats, in set_com_conf's parameter order.
            IntPtr ptrConfSt = client.set_com_conf(ip, 1, 100, 3);


            mConfSt = (com_conf_st)System.Runtime.InteropServices.Marshal.PtrToStructure(
                                          ptrConfSt, typeof(com_conf_st));
        }
        public string wagabrutto(int nrplatformy)
        {

            IntPtr ptrMeas;
            ptrMeas = client.get_measurement_st(ref mConfSt, nrplatformy);
            // A native failure returns a zero pointer: there is no reading, so the weight is empty.
            if (ptrMeas == IntPtr.Zero) { return ""; }


            measurement_st meas = (measurement_st)System.Runtime.InteropServices.Marshal.PtrToStructure(
                                                                        ptrMeas, typeof(measurement_st));

            // PtrToStructure already copied the LPStr fields into managed strings, so s stays
            // valid after the native measurement is freed below.
            string s = meas.Brutto;
            client.free_measurement_st(ptrMeas);
            return s;
        }

        public string waganetto(int nrplatformy)
        {
            IntPtr ptrMeas;
            // A native failure returns a zero pointer: there is no reading, so the weight is empty.
            ptrMeas = client.get_measurement_st(ref mConfSt, nrplatformy);
            if (ptrMeas == IntPtr.Zero) { return ""; }


            measurement_st meas = (measurement_st)System.Runtime.InteropServices.Marshal.PtrToStructure(ptrMeas, typeof(measurement_st));

            string s = meas.Netto;
            client.free_measurement_st(ptrMeas);

            return s;

        }
        public void taruj(int nrplatformy)
        {
            client.tarring(ref mConfSt, nrplatformy);
        }
        public void zeruj(int nrplatformy)
        {
            client.zeroing(ref mConfSt, nrplatformy);
        }
        /// <summary>
        /// Returns the InputsState filled by get_inputs_outputs, which Program compares against 1
        /// and 2 as button states; it starts as 0 from new IOStates().
        /// </summary>
        public int przyciski()
        {
            IOStates inputs;
            inputs = new IOStates();

            client.get_inputs_outputs(ref mConfSt, ref inputs);

            client.get_input(ref inputs, 1);

            return inputs.InputsState;
        }
    }
}
