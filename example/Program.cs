// Does the desktop client's part, which would create KNmViaNi over COM:
// Example.exe host port user company
using System;
using KNmViaNiBD;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Expects host, port, user and company in that order; with fewer arguments, args[i] throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void Main(string[] args)
        {
            using (KNmViaNi client = new KNmViaNi())
            {
                client.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int result = client.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + result + " " + Show(dataOut) + " error: " + error);
                // Only 1 means the login was refused. The tests show that a lost connection
                // returns 0 with the error text filled in, so the run continues in that case.
                if (result == 1)
                    return;

                client.AsignaEmpresa(new object[] { args[3] });
                Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
                result = client.EjecutarSQL(new object[] { "SELECT NOMBRE FROM EMPLEADOS" }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + result + " " + Show(dataOut) + " error: " + error);

                int count;
                object ownerData = "";
                object answer = client.AS_ApplyUpdates("Empleados", "delta of " + args[3], 0, out count, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + Show(answer) + " errors: " + count);
                // Passing DBNull means no parameters; the tests show it reaches the server as an
                // empty list.
                object parameters = DBNull.Value;
                answer = client.AS_GetRecords("Empleados", -1, out count, 0, "", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Show(answer) + " records: " + count);
            }
        }

        private static string Show(object value)
        {
            object[] values = value as object[];
            // An object[] prints as "{ a, b }", DBNull prints as its name, and anything else
            // prints its string form, with null giving an empty string.
            return values == null ? (value is DBNull ? "DBNull" : "" + value) : "{ " + string.Join(", ", values) + " }";
        }
    }
}
