/*
 * Process entry point that keeps one running client per machine session with a named mutex and
 * lets a second launch with "--stop" shut that client down. The running instance hosts StopService
 * on a local named pipe before starting the WPF App. A "--stop" launch connects to the same
 * endpoint and calls Stop, which queues App shutdown on the UI dispatcher from a background
 * thread. A plain launch that cannot take the mutex at once exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace LorlaVan.Client.RemoteInkClientApp
{
    public class SingleInstanceApp
    {
        private static Mutex mutex = new Mutex(false, @"LorlaVan.Client.RemoteInkClient.App");

        [STAThread]
        private static void Main(string[] args)
        {
            var argsList = new List<string>(args);
            // A "--stop" launch only sends the message and returns, so it never takes the mutex or
            // starts an app of its own.
            if (argsList.Contains("--stop"))
            {
                try
                {
                    var stopService = StopService.Connect();
                    stopService.Stop();
                    Console.WriteLine("Sent stop message to running client.");
                }
                catch (Exception)
                {
                    Console.WriteLine("Cannot find instance to stop.");
                }
                return;
            }
            // TimeSpan.Zero makes this a non-blocking test, so a second instance leaves at once
            // instead of waiting for the first to exit.
            if (!mutex.WaitOne(TimeSpan.Zero, false))
            {
                Console.WriteLine("Another instance of the app is running. Bye!");
                return;
            }
            try
            {
                // The host is opened before App.Main so stop requests are accepted for as long as
                // the app runs.
                var stopServiceHost = new StopServiceHost();
                stopServiceHost.Open();

                App.Main();
            }
            finally
            {
                // Only reached after the mutex was acquired, because both earlier returns lie
                // outside this try block.
                mutex.ReleaseMutex();
            }
        }
    }

    [ServiceContract]
    public interface IStopService
    {
        [OperationContract]
        void Stop();
    }

    public class StopService : IStopService
    {
        private static readonly ChannelFactory<IStopService> pipeFactory =
                new ChannelFactory<IStopService>(
                new NetNamedPipeBinding(),
                StopServiceHost.Endpoint);
        public void Stop()
        {
            // Send the "Stop" message in a different thread so our
            // message has a chance to finish before shutting down.
            new Thread(() =>
            {
                Thread.Sleep(500);

                // BeginInvoke used to avoid possible deadlock
                App.Current.Dispatcher.BeginInvoke((Action)(App.Current.Shutdown));
            }).Start();
        }

        public static IStopService Connect()
        {
            return pipeFactory.CreateChannel();
        }
    }

    public class StopServiceHost : ServiceHost
    {
        private static readonly string servicePath = "StopService";
        private static readonly Uri baseAddress = new Uri(@"net.pipe://localhost/LorlaVan/");
        
        public static readonly EndpointAddress Endpoint =
            new EndpointAddress(new Uri(baseAddress, servicePath));

        public StopServiceHost() : base(typeof(StopService), baseAddress)
        {
            AddServiceEndpoint(typeof(IStopService), new NetNamedPipeBinding(), servicePath);
        }
    }
}
