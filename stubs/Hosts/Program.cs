// Stand-in hosts for running the relay here: the data collector and the controller.
using System;
using System.Threading;

namespace Hosts
{
    public static class Program
    {
        /// <summary>
        /// collector PORT KEY RESULT_IP CONTROLLER_ID, controller FORWARD_PORT DISCOVERY_PORT STORE_ID, or
        /// sql CONNECTION_STRING SCRIPT to run a T-SQL script through the SQL Server stand-in.
        /// </summary>
        public static int Main(string[] args)
        {
            IDisposable host;
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "collector" when args.Length == 5:
                    host = new DataCollector(int.Parse(args[1]), args[2], args[3], args[4]);
                    break;
                case "controller" when args.Length == 4:
                    host = new Controller(int.Parse(args[1]), int.Parse(args[2]), args[3]);
                    break;
                case "sql" when args.Length == 3:
                    using (var connection = new System.Data.SqlClient.SqlConnection(args[1]))
                    {
                        connection.Open();
                        var command = connection.CreateCommand();
                        command.CommandText = System.IO.File.ReadAllText(args[2]);
                        command.ExecuteNonQuery();
                    }
                    return 0;
                default:
                    Console.Error.WriteLine("usage: Hosts collector PORT KEY RESULT_IP CONTROLLER_ID | controller FORWARD_PORT DISCOVERY_PORT STORE_ID | sql CONNECTION_STRING SCRIPT");
                    return 2;
            }
            Console.WriteLine("Listening; press Ctrl+C to stop.");
            using (host)
            {
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
