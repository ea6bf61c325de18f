/*
 * Picks how the relay runs: when the Windows service manager launches it, it hands a RelayService
 * to ServiceBase.Run; otherwise it runs a Relay in the console until Ctrl+C and then disposes it.
 */
using System;
using System.ServiceProcess;
using System.Threading;

namespace AlohaRelay
{
    /// <summary>
    /// Runs the relay as the Windows service AlohaSpyRelay when the service manager starts it, and as
    /// a console program otherwise.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (OperatingSystem.IsWindows() && !Environment.UserInteractive)
            {
                ServiceBase.Run(new RelayService());
                return;
            }

            using (var relay = new Relay())
            {
                var stop = new ManualResetEvent(false);
                // Setting e.Cancel stops Ctrl+C from ending the process, so WaitOne returns and
                // leaving the using block disposes the relay.
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                relay.Start();
                Console.WriteLine($"{Relay.ServiceName} is running; press Ctrl+C to stop.");
                stop.WaitOne();
            }
        }
    }

    public class RelayService : ServiceBase
    {
        private Relay _relay;

        public RelayService()
        {
            ServiceName = Relay.ServiceName;
        }

        protected override void OnStart(string[] args)
        {
            _relay = new Relay();
            _relay.Start();
        }

        protected override void OnStop()
        {
            // Null when OnStart never created the relay.
            _relay?.Dispose();
        }
    }
}
