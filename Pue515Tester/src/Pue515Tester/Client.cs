using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Pue515Tester
{
    /// <summary>
    /// P/Invoke declarations for PUE515client.dll. They use the default calling convention, and
    /// every StringBuilder must be created by the caller with enough capacity for the text written
    /// into it.
    /// </summary>
    public class client
    {
        ///<summary> 
        ///Funkcja wysyła do wagi we wskazanym adresie wiadomość o dowolnej treści,
        ///po czym odczekuje odpowiednio ustalony czas na otrzymanie dowolnej odpowiedzi	
        ///<param name="config">Struktura z konfiguracją wagi</param>
        ///<param name="query_text">Komenda do wagi</param>
        ///<param name="response_buffer">Bufor na odpowiedź z wagi</param>
        ///<return>W przypadku sukcesu </return>zwraca 0, w przypadku niepowodzenia funkcja zwróci kod błędu 	
        ///</summary> 
        [DllImport(@"PUE515client.dll")]
        public static extern int request_com_conf(
            ref com_conf_st config,
            [MarshalAs(UnmanagedType.LPStr)] string query_text,
            StringBuilder response_buffer);

        /// <summary>
        /// Variant that takes the connection fields directly instead of a com_conf_st.
        /// </summary>
        [DllImport(@"PUE515client.dll")]
        public static extern int request
        (
            [MarshalAs(UnmanagedType.LPStr)] string IP,
            int adress,
            [MarshalAs(UnmanagedType.LPStr)] string query_text,
            int timeout,
            StringBuilder response_buffer,
            int repeat_number
        );

        ///<summary>
        ///Funkcja wysyła do ustalonego adresu komendę weź wynik ważenia, następnie dane są umieszczane we wskazanych polach tekstowych
        ///<param name="config">Struktura z konfiguracją wagi</param>
        ///<param name="brutto">Wskazany z punktu programu ciąg znaków do którego wpisywana jest wartość odczytana z wagi (wartość brutto) </param>
        ///<param name="netto">Wskazany z punktu programu ciąg znaków do którego wpisywana jest wartość odczytana z wagi (wartość netto) </param>
        ///<param name="tare">Wskazany z punktu programu ciąg znaków do którego wpisywana jest wartość odczytana z wagi (wartość tary) </param>
        ///<param name="unit">Wskazany z punktu programu adres do którego wpisywana jest wartość odczytana z wagi (jednostka) </param>
        ///<param name="flags">Wskazany z punktu programu adres do którego wpisywana jest wartość odczytana z wagi (flagi statusu) </param>
        ///<param name="platform">Numer platformy, z której odczytana zostanie wartość masy</param>
        ///<return>W przypadku sukcesu zwraca 0, w przypadku niepowodzenia funkcja zwróci kod błędu</return>		
        ///</summary>
        [DllImport("PUE515client.dll")]
        public static extern int get_reading
        (
            ref com_conf_st config,
            StringBuilder brutto,
            StringBuilder netto,
            StringBuilder tare,
            out int unit,
            out int flags,
            int platform
         );

        ///<summary>
        ///Funkcja wysyła do wagi we wskazanym adresie wiadomość o treści GS WR AF,
        ///następnie dla otrzymanej odpowiedzi alokowana jest pamięć na którą wskazuje zmienna zwracana przez funkcję.
        ///<param name="config">Struktura z konfiguracją wagi</param>
        ///<param name="platform">Numer platformy, z której odczytana zostanie wartość masy</param>
        ///<return>Zwraca wskaznik 0 w przypadku niepowodzenia, w przypadku sukcesu zwraca wskaźnik na zmienną</return>
        ///</summary>
        [DllImport(@"PUE515client.dll")]
        public static extern IntPtr get_measurement_st
        (
            ref com_conf_st config,
            int platform
        );

        // *******************************************************
        // ************** funkcje dostępu *******************
        // *******************************************************

        ///<summary> 
        ///Użytkownik musi stworzyć konfigurację komunikacji z wagą za pomocą tej funkcji. 
        ///Funkcja zwraca wskaźnik do struktury com_conf_st zaalokowanej na stercie.
        ///<param name="ip">IP komputera</param>
        ///<param name="adress">adres wagi </param>
        ///<param name="timeout">Czas oczekiwania</param>
        ///<param name="repeat_number">Liczba powtórzeń</param>
        ///<return>Zwraca wskaźnik na strukturę </return>
        ///</summary> 	
        [DllImport(@"PUE515client.dll")]
        public static extern IntPtr set_com_conf
         (
            string ip,
            int adress,
            int timeout,
            int repeat_number
         );

        // Życie struktur
        // Gdy klient uzyska dostęp do pola lub wskaźnika utworzonej struktury jest on zobowiązany do zwolnienia pamięci po tej
        // strukturze za pomocą odpowiedniej funkcji (tak komfigurację)

        // ***************************
        //  Zarządzanie wagą i modułami PMP
        //komendy odpowiadające za obsługę wag.
        //1.Komenda wykonania tarowania

        ///<summary>komenda tarowania wagi</summary>
        ///<param name="config">Struktura z konfiguracją wagi</param>/// 
        ///<param name="platform">Numer platformy - numeracja od 0</param> 
        ///<return>W przypadku sukcesu zwraca 0, w przypadku niepowodzenia funkcja zwróci kod błędu </return>
        [DllImport(@"PUE515client.dll")]
        public static extern int tarring
        (
            ref com_conf_st config,
            int platform
        );

        /// <summary> 

        ///Komenda odczytania statusu tarowania wagi	
        ///<param name="config">Struktura z konfiguracją wagi</param>/// 
        ///<param name="status">Status komendy tarowania</param>/// 
        ///<param name="platform">Numer platformy - numeracja od 0</param>
        ///<return>W przypadku sukcesu zwraca 0, w przypadku niepowodzenia funkcja zwróci kod błędu </return>
        ///</summary> 		

        [DllImport(@"PUE515client.dll")]
        public static extern int get_tarring_status
        (
            ref com_conf_st config,
            ref int status,
            int platform
        );

        ///<summary> 
        ///Komenda ustalenia wartości tary
        ///<param name="config">Struktura z konfiguracją wagi</param>/// 
        ///<param name="tare">Wartość tary</param>/// 
        ///<param name="platform">Numer platformy - numeracja od 0</param> 
        ///<return>W przypadku sukcesu zwraca 0, w przypadku niepowodzenia funkcja zwróci kod błędu </return>
        ///</summary> 		

        [DllImport(@"PUE515client.dll")]
        public static extern int set_tare
        (
            ref com_conf_st config,
            float tare,
            int platform
        );

        ///<summary>Komenda zerowania wagi</summary>	
        ///<param name="config">Struktura z konfiguracją wagi</param>/// 
        ///<param name="platform">Numer platformy - numeracja od 0</param> 
        ///<return>W przypadku sukcesu zwraca 0, w przypadku niepowodzenia funkcja zwróci kod błędu </return>	

        [DllImport(@"PUE515client.dll")]
        public static extern int zeroing
        (
            ref com_conf_st config,
            int platform
        );

        /// <summary> 
        ///Funkcja zwracająca status zerowania wagi
        ///<param name="config">Struktura z konfiguracją wagi</param>/// 
        ///<param name="status">Wskazany z punktu programu ciąg znaków do którego wpisywana jest wartość odczytana z wagi (status zerowania) </param>/// 
        ///<param name="platform">Numer platformy - numeracja od 0</param>
        ///<return>W przypadku sukcesu </return>zwraca 0, w przypadku niepowodzenia funkcja zwróci kod błędu 		
        ///</summary> 	

        [DllImport(@"PUE515client.dll")]
        public static extern int get_zeroing_status
        (
            ref com_conf_st config,
            ref int status,
            int platform
        );

        // ****************************
        // Funkcje dostępowe


        /// <summary> 
        ///Odczytanie wartości zmiennych i stanu po komendzie get_measurement_st może nastąpić poprzez 
        ///funkcje, których wykonanie przedstawiono poniżej, jednakże użytkownik może sam odczytujać wartości
        ///zmiennych jak i analizować wartości zmiennych statusu, zgodnie z ich
        ///dokumentacją		
        ///<param name="measurement">Struktura pomiarowa</param>/// 
        ///<return>W przypadku sukcesu </return>zwraca 0, w przypadku niepowodzenia funkcja zwróci kod błędu 	
        ///</summary> 

        [DllImport(@"PUE515client.dll")]
        public static extern int is_correct_weight
        (
            ref measurement_st measurement
        );

        /// <summary> 
        ///Funkcja umożliwia skonwertowanie wartości brutto otrzymanej w zmiennej zwróconej po komendzie get_measurement_st na format
        ///liczby zmiennoprzecinkowej(float)
        ///<param name="measurement">Struktura pomiarowa</param>/// 
        ///<return>W przypadku sukcesu </return>zwraca wartość liczbową typu float
        ///</summary> 	

        [DllImport(@"PUE515client.dll")]
        public static extern float get_brutto_float
        (
            ref measurement_st measurement
        );


        /// <summary> 
        ///Funkcja umożliwia skonwertowanie wartości brutto otrzymanej w zmiennej zwróconej po komendzie get_measurement_st na format
        ///ciągu znaków(string)
        ///<param name="measurement">Struktura pomiarowa</param>/// 
        ///<param name="weight">Wskazany z punktu programu ciąg znaków do którego wpisywana jest wartość odczytana z wagi (wartość brutto) </param>/// 
        ///<return>W przypadku sukcesu zwraca 0, w przypadku niepowodzenia funkcja zwróci kod błędu</return>		
        ///</summary> 	

        [DllImport(@"PUE515client.dll")]
        public static extern int get_brutto_string
        (
            ref measurement_st measurement,
            StringBuilder weight
        );

        /// <summary> 
        ///Funkcja umożliwia skonwertowanie wartości netto otrzymanej w zmiennej zwróconej po komendzie get_measurement_st na format
        ///liczby zmiennoprzecinkowej(float)
        ///<param name="measurement">Struktura pomiarowa</param>/// 
        ///<return>W przypadku sukcesu </return>zwraca wartość liczbową typu float
        ///</summary> 	

        [DllImport(@"PUE515client.dll")]
        public static extern float get_netto_float
        (
            ref measurement_st measurement
        );

        /// <summary> 
        ///Funkcja umożliwia skonwertowanie wartości netto otrzymanej w zmiennej zwróconej po komendzie get_measurement_st na format ciągu znaków(string)
        ///<param name="measurement">Struktura pomiarowa</param>/// 
        ///<param name="weight">Wskazany z punktu programu ciąg znaków do którego wpisywana jest wartość odczytana z wagi (wartość netto) </param>/// 
        ///<return>W przypadku sukcesu </return>zwraca 0, w przypadku niepowodzenia funkcja zwróci kod błędu 		
        ///</summary> 	

        [DllImport(@"PUE515client.dll")]
        public static extern int get_netto_string
        (
            ref measurement_st measurement,
            StringBuilder weight
        );

        ///<summary> 
        ///Funkcja umożliwia odczytanie jednostki otrzymanej w zmiennej zwróconej po komendzie get_measurement_st w formacie ciągu
        ///znaków(string) 
        ///<param name="measurement">Struktura pomiarowa</param>/// 
        ///<param name="unit">Wskazany z punktu programu ciąg znaków do którego wpisywana jest wartość odczytana z wagi (unit) </param>/// 
        ///<return>W przypadku sukcesu </return>zwraca 0, w przypadku niepowodzenia funkcja zwróci kod błędu 		
        ///</summary> 	
        [DllImport(@"PUE515client.dll")]
        public static extern int get_unit_string
        (
            ref measurement_st measurement,
            StringBuilder unit
        );

        /// <summary>
        /// Returns the unit as an integer. The order of the Unit enum is what a caller can compare
        /// it against.
        /// </summary>
        [DllImport(@"PUE515client.dll")]
        public static extern int get_unit_int
        (
            ref measurement_st measurement
        );

        /// <summary> 
        ///Funkcja umożliwia skonwertowanie wartości tara otrzymanej w zmiennej zwróconej po komendzie get_measurement_st na format
        ///liczby zmiennoprzecinkowej(float)
        ///<param name="measurement">Struktura pomiarowa</param>/// 
        ///<return>W razie sukcesu </return>zwraca wartość liczbową typu float
        ///</summary> 	

        [DllImport(@"PUE515client.dll")]
        public static extern float get_tare_float
        (
            ref measurement_st measurement
        );

        /// <summary> 
        ///Funkcja umożliwia skonwertowanie wartości tara otrzymanej w zmiennej zwróconej po komendzie get_measurement_st na format ciągu
        ///znaków(string)
        ///<param name="measurement">Struktura pomiarowa</param>/// 
        ///<param name="tare">Wskazany z punktu programu ciąg znaków do którego wpisywana jest wartość odczytana z wagi (tara) </param>/// 
        ///<return>W przypadku sukcesu </return>zwraca 0, w przypadku niepowodzenia funkcja zwróci kod błędu 		
        ///</summary> 	

        [DllImport(@"PUE515client.dll")]
        public static extern int get_tare_string
        (
            ref measurement_st measurement,
            StringBuilder tare
        );

        /// <summary> 
        ///Funkcja umożliwia odczytanie liczby miejsc dziesiętnych otrzymanego wyniku ważenia z formacie ciągu
        ///znaków(string)
        ///<param name="measurement">Struktura pomiarowa</param>/// 
        ///<return>W przypadku sukcesu </return>zwróci liczbe miejsc dziesiętnych stringa zawierającego wartość odczytu z wagi
        ///</summary> 	

        [DllImport(@"PUE515client.dll")]
        public static extern int get_fraction_lenght
        (
            ref measurement_st measurement
        );

        /// <summary> 
        ///Funkcja umożliwia sprawdzenie, czy waga jest wyzerowana
        ///<param name="measurement">Struktura pomiarowa</param>/// 
        ///<return>Zwróci wartość większa o 0 gdy waga jest wyzerowana  </return>
        ///</summary> 	

        [DllImport(@"PUE515client.dll")]
        public static extern int is_status_zero
        (
            ref measurement_st measurement
        );


        /// <summary> 
        ///Funkcja umożliwia sprawdzenie, czy waga jest w stanie ustalonym
        ///<param name="measurement">Struktura pomiarowa</param>/// 
        ///<return>Zwróci wartość większa o 0 gdy waga jest w stanie ustalonym </return>
        ///</summary> 	

        [DllImport(@"PUE515client.dll")]
        public static extern int is_status_stable
        (
            ref measurement_st measurement
        );
        /// <summary> 
        ///Funkcja umożliwia sprawdzenie, czy waga jest otarowana
        ///<param name="measurement">Struktura pomiarowa</param>/// 
        ///<return>Zwróci wartość większa o 0 gdy waga jest otarowana </return>
        ///</summary> 	

        [DllImport(@"PUE515client.dll")]
        public static extern int is_status_tare
        (
            ref measurement_st measurement
        );

        /// <summary>
        /// The is_status_* calls each test one flag of the measurement; per the sibling comments, a
        /// value above 0 means the flag is set.
        /// </summary>
        [DllImport(@"PUE515client.dll")]
        public static extern int is_status_OK
        (
            ref measurement_st measurement
        );

        [DllImport(@"PUE515client.dll")]
        public static extern int is_status_FULL
        (
            ref measurement_st measurement
        );

        [DllImport(@"PUE515client.dll")]
        public static extern int is_status_NULL
        (
            ref measurement_st measurement
        );

        [DllImport(@"PUE515client.dll")]
        public static extern int is_status_LH
        (
            ref measurement_st measurement
        );

        [DllImport(@"PUE515client.dll")]
        public static extern int is_status_range2
        (
            ref measurement_st measurement
        );


        [DllImport(@"PUE515client.dll")]
        public static extern int is_status_range3
        (
            ref measurement_st measurement
        );

        /// <summary>
        /// The result can be read against the OperWyzStatus values.
        /// </summary>
        [DllImport(@"PUE515client.dll")]
        public static extern int get_operation_status
        (
            ref measurement_st measurement
        );

        // Życie struktur
        // Gdy klient uzyska dostęp do pola lub wskaźnika utworzonej struktury jest on zobowiązany do zwolnienia pamięci po tej
        // strukturze za pomocą odpowiedniej funkcji (ta zeruje pole i jeśli wskazuje na niezerowy wskaźnik

        [DllImport("PUE515client.dll")]
        public static extern int free_com_conf_st(IntPtr config);

        /// <summary>
        /// Takes the pointer returned by get_measurement_st. Any managed copy made with
        /// PtrToStructure must be taken before this call.
        /// </summary>
        [DllImport("PUE515client.dll")]
        public static extern int free_measurement_st(IntPtr measurement);

        ///<summary> 
        ///Komenda do odczytu wszystkich stanów wejść/wyjść modułu PSM 
        /// </summary> 	
        ///<param name="config">Struktura z konfiguracją wagi</param>///
        ///<param name="inputs">Struktura w którą wpisywany jest zwracany status IO</param> 
        ///<return> Zwraca 0 dla sukcesu </return>
        [DllImport("PUE515client.dll")]
        public static extern int get_inputs_outputs(ref com_conf_st config, ref IOStates inputs);

        /// <summary> 
        ///Zwraca stan wybranego wejścia. 
        ///<param name="inputs">Struktura wyjść odczytana za pomocą get_inputs_outputs</param>///
        ///<param name="number">Numer wejścia 0-15</param> 
        /// </summary> 	
        [DllImport("PUE515client.dll")]
        public static extern int get_input(ref IOStates inputs, int number);


        /// <summary> 
        ///Zwaraca sumę logiczną sygnałów wejść od nr 0-15
        ///<param name="inputs">Struktura wejść odczytana za pomocą get_inputs_outputs</param> 
        /// </summary> 	
        [DllImport("PUE515client.dll")]
        public static extern int get_input_or(ref IOStates inputs, int number);


        ///<summary>  
        ///Zwaraca iloczyn logiczny sygnałów wejść od nr 0-15
        ///<param name="inputs">Struktura wejść odczytana za pomocą get_inputs_outputs</param>
        /// </summary>
        [DllImport("PUE515client.dll")]
        public static extern int get_input_and(ref IOStates inputs, int number);


        /// <summary> 
        ///Ustawia wyjścia zgodnie z maską binarną
        ///<param name="config">Struktura z konfiguracją wagi</param>
        ///<param name="mask">Maska określająca sygnały na 16 wyjściach</param>
        ///<param name="state">Maska określająca włączenie wyjść o numerach podanych w masce</param>
        ///<return> W przypadku sukcesu funkcja zwróci 0</return>
        /// </summary> 
        [DllImport("PUE515client.dll")]
        public static extern int set_outputs(ref com_conf_st config, int mask, int state);


        /// <summary> 
        ///Ustawia wskazane wyjście
        ///<param name="config">Struktura z konfiguracją wagi</param>
        ///<param name="number">Numer wyjścia</param>
        ///<return> W przypadku sukcesu funkcja zwróci 0</return>
        /// </summary> 	
        [DllImport("PUE515client.dll")]
        public static extern int set_output(ref com_conf_st config, int number);

        /// <summary> 
        ///Wyłącza wskazane wyjście
        ///<param name="config">Struktura z konfiguracją wagi</param>
        ///<param name="number">Numer wyjścia</param>
        ///<return> W przypadku sukcesu funkcja zwróci 0</return>
        /// </summary> 	
        [DllImport("PUE515client.dll")]
        public static extern int clear_output(ref com_conf_st config, int number);

        /// <summary> 
        ///Ustawia parametry dozowania
        ///<param name="config">Struktura z konfiguracją wagi</param>
        ///<param name="param">Struktura opisująca dozownik</param>
        ///<return> W przypadku sukcesu funkcja zwróci 0</return>
        /// </summary> 			

        [DllImport("PUE515client.dll")]
        public static extern int set_dosage_params(ref com_conf_st config, ref DosageParams param);
        /// <summary> 
        ///Odczytuje parametry dozowania
        ///<param name="config">Struktura z konfiguracją wagi</param>
        ///<param name="param">Struktura odczytanych parametrów dozownika</param>
        ///<return> W przypadku sukcesu funkcja zwróci 0</return>
        /// </summary> 	
        [DllImport("PUE515client.dll")]
        public static extern int get_dosage_params(ref com_conf_st config, ref DosageParams param);

        /// <summary> 
        /// Kontroluje uruchamianie dozowania
        ///<param name="config">Struktura konfiguracyjna</param>
        ///<param name="dosage">Numer dozownika od 0-2</param>
        /// <return> W przypadku sukcesu funkcja zwróci 0</return>
        /// </summary> 	
        [DllImport("PUE515client.dll")]
        public static extern int start_dosage(ref com_conf_st config, int dosage);


        /// <summary>  
        /// Przerywa dozowanie
        ///<param name="config">Struktura konfiguracyjna</param>
        ///<param name="dosage">Numer dozownika od 0-2</param>
        ///<return> W przypadku sukcesu funkcja zwróci 0</return>
        /// </summary> 	
        [DllImport("PUE515client.dll")]
        public static extern int stop_dosage(ref com_conf_st config, int dosage);
        /// <summary> 
        /// Odczytuje status dozowania
        ///<param name="config">Struktura konfiguracyjna</param>
        ///<param name="dosage">Numer dozownika od 0-2</param>
        ///<param name="status">Status dozownika</param>
        ///<return> W przypadku sukcesu funkcja zwróci 0</return>
        /// </summary>
        [DllImport("PUE515client.dll")]
        public static extern int get_dosage_status(ref com_conf_st config, int dosage, ref int status);
    }
}
