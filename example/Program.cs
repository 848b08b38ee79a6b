/*
 * Runs one client session from the command line: it points a KBpPecla at the application server
 * and logs in. Only when login returns 0 does it ask for the server date, send a three-byte delta
 * for the Clientes provider and read that provider back. The client is disposed in every case.
 */
using System;
using KBpPeclaBD;

namespace Example
{
    // Does what a VB client of KBpPeclaBD.KBpPecla does. Arguments: server (host:port), service, user, password.
    static class Program
    {
        static void Main(string[] args)
        {
            KBpPecla pecla = new KBpPecla();
            pecla.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int res = pecla.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + res + " " + (dataOut is object[] ? string.Join(",", (object[])dataOut) : "") + " " + error);
            if (res == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + pecla.BuscarFechaServidor());
                int errorCount, recsOut;
                object ownerData = null, parameters = DBNull.Value;
                pecla.AS_ApplyUpdates("Clientes", new byte[] { 1, 2, 3 }, -1, out errorCount, ref ownerData);
                object packet = pecla.AS_GetRecords("Clientes", -1, out recsOut, 0, "", ref parameters, ref ownerData);
                // The cast throws if the packet comes back as anything but a byte array, null
                // included.
                Console.WriteLine("AS_GetRecords: " + BitConverter.ToString((byte[])packet));
            }
            pecla.Dispose();
        }
    }
}
