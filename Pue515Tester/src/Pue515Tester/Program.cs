using Pue515.Properties;
using System;
using System.IO;
using System.Net.Sockets;

namespace Pue515Tester
{
    static class Program
    {

        static void Main(string[] args)
        {
            // Index of the platform used by S, T, Z and the buttons; 0 to 3, set by commands 1 to
            // 4 and kept across connections.
            int platformNumber = 0;
            // Latches that make a held button act once: set to 1 after acting, cleared when the
            // input state is neither 1 nor 2.
            int condition1 = 0;
            int condition2 = 0;
            // The scale config is built once here and reused for every client session.
            Waga waga = new Waga("127.0.0.1");
            // This writer is replaced by a network-stream writer on every pass of the inner loop,
            // so replies never go to this file, which is closed at once.
            BinaryWriter writer = new BinaryWriter(File.Open("fileName.bin", FileMode.Create));
            writer.Close();
        Begin: while (true)
            {

                // A new listener is made on each pass of the outer loop because the previous one
                // is stopped before jumping back to Begin.
                TcpListener server = new TcpListener(System.Net.IPAddress.Parse("127.0.0.1"), 60001);

                server.Start();

                // Blocks until a client connects; no other client is accepted until this one
                // disconnects.
                TcpClient client = server.AcceptTcpClient();

                Console.WriteLine("Nawiązano połączenie");

                // With a 10 ms timeout a read with no data throws IOException instead of blocking,
                // which keeps the loop turning so the buttons are polled while the client is idle.
                client.ReceiveTimeout = 10;
                BinaryReader reader = new BinaryReader(client.GetStream());

                // "puste" matches no command case, so a pass that reads no character only polls
                // the buttons.
                string znak = "puste";
                while (true)
                {
                    try
                    {
                        writer = new BinaryWriter(client.GetStream());
                        // ReadChar decodes one UTF-8 character, so each command is a single
                        // character such as S.
                        znak = reader.ReadChar().ToString();

                    }
                    catch (Exception e)
                    {

                        // Exceptions are matched by exact type name, so a subclass of these types
                        // falls to default and is only printed.
                        switch (e.GetType().ToString())
                        {
                            // A read timeout: nothing arrived, so the pass goes on with znak still
                            // "puste".
                            case "System.IO.IOException":
                                break;
                            // The client closed the connection; the socket and listener are
                            // released and a new connection is awaited.
                            case "System.IO.EndOfStreamException":
                                client.Close();
                                server.Stop();
                                Console.WriteLine("Zakończono połączenie");
                                goto Begin;
                            // Raised when the stream can no longer be used; handled like a
                            // disconnect, also clearing the console.
                            case "System.InvalidOperationException":
                                client.Close();
                                server.Stop();
                                Console.Clear();
                                Console.WriteLine("Zakończono połączenie");
                                goto Begin;
                            default:
                                Console.WriteLine(e.GetType().ToString());
                                break;
                        }
                    }

                    string staw = "";

                    switch (znak)
                    {
                        // BinaryWriter.Write(string) sends a 7-bit-encoded length before the UTF-8
                        // bytes, so a net reading of 12.5 goes out as the byte 7 followed by
                        // "S12.5OK"; a failed reading gives an empty string and the reply "SOK".
                        case "S":
                            {
                                Console.WriteLine("Ważenie.");
                                staw = waga.waganetto(platformNumber);
                                writer.Write("S" + staw + "OK");
                                Console.WriteLine("Wysłano stan wagi.{0}", staw);
                                break;
                            }
                        // Always reads platform 1 whatever platform is selected, and answers with
                        // a W prefix, not N.
                        case "N":
                            {
                                Console.WriteLine("Ważenie 2.");
                                staw = waga.waganetto(1);
                                writer.Write("W" + staw + "OK");
                                Console.WriteLine("Wysłano stan wagi 2.{0}", staw);
                                break;
                            }
                        case "T":
                            {
                                Console.WriteLine("Tarowanie wagi.");
                                waga.taruj(platformNumber);
                                writer.Write("TOK");
                                Console.WriteLine("Dokonano tarowania.");
                                break;
                            }
                        // A and E act on platform 1 as T and Z act on the selected platform, each
                        // echoing its own letter plus OK.
                        case "A":
                            {
                                Console.WriteLine("Tarowanie wagi 2.");
                                waga.taruj(1);
                                writer.Write("AOK");
                                Console.WriteLine("Dokonano tarowania 2.");
                                break;
                            }
                        case "Z":
                            {
                                Console.WriteLine("Zerowanie wagi.");
                                waga.zeruj(platformNumber);
                                writer.Write("ZOK");
                                Console.WriteLine("Dokonano zerowania wagi.");
                                break;
                            }
                        case "E":
                            {
                                Console.WriteLine("Zerowanie wagi 2.");
                                waga.zeruj(1);
                                writer.Write("EOK");
                                Console.WriteLine("Dokonano zerowania wagi 2.");
                                break;
                            }

                        // Digits select platforms 0 to 3; the console shows the index plus 1 and
                        // the reply echoes the digit with OK.
                        case "1":
                            {
                                platformNumber = 0;
                                Console.WriteLine("Usawiono platformę nr:{0}", platformNumber + 1);
                                writer.Write("1OK");
                                break;
                            }
                        case "2":
                            {
                                platformNumber = 1;
                                Console.WriteLine("Usawiono platformę nr:{0}", platformNumber + 1);
                                writer.Write("2OK");
                                break;
                            }
                        case "3":
                            {
                                platformNumber = 2;
                                Console.WriteLine("Usawiono platformę nr:{0}", platformNumber + 1);
                                writer.Write("3OK");
                                break;
                            }
                        case "4":
                            {
                                platformNumber = 3;
                                Console.WriteLine("Usawiono platformę nr:{0}", platformNumber + 1);
                                writer.Write("4OK");
                                break;
                            }

                        // Any other character gets no reply.
                        default:
                            break;
                    }
                    // The input bitmask is compared as a decimal string: "1" means only bit 0 is
                    // set, "2" only bit 1; any other value, such as 3 for both, falls to default.
                    switch (waga.przyciski().ToString())
                    {
                        case "1":
                            {
                                if (condition1 == 0)
                                {
                                    Console.WriteLine("Stan wagi:");
                                    staw = waga.waganetto(platformNumber);
                                    // A button-triggered reading sends the same "S…OK" frame as
                                    // the S command, so the client cannot tell the two apart.
                                    // A client that has broken off is let go, as at a disconnect in the read above.
                                    try { writer.Write("S" + staw + "OK"); }
                                    catch (IOException) { client.Close(); server.Stop(); Console.WriteLine("Zakończono połączenie"); goto Begin; }
                                    Console.WriteLine("Wysłano stan wagi.{0}", staw);
                                    condition1 = 1;
                                }
                                break;
                            }
                        case "2":
                            {
                                if (condition2 == 0)
                                {
                                    Console.WriteLine("Tarowanie");
                                    waga.taruj(platformNumber);
                                    try { writer.Write("TOK"); }
                                    catch (IOException) { client.Close(); server.Stop(); Console.WriteLine("Zakończono połączenie"); goto Begin; }
                                    Console.WriteLine("Dokonano tarowania.");
                                    condition2 = 1;
                                }
                                break;
                            }
                        // Releasing the buttons, or pressing both, clears both latches so the next
                        // press acts again; e.g. states 1, 1, 1, 0, 1 send two readings.
                        default:
                            {
                                condition1 = 0;
                                condition2 = 0;
                                break;
                            }
                    }


                    // Reset so each character is handled once; if the next read times out, that
                    // pass only polls the buttons.
                    znak = "puste";


                }
            }


        }

    }
}
