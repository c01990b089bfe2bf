// Starts the server stand-ins: StrataSync and the address look-up, on 127.0.0.1, until Enter (or until stopped, without input).
namespace EVTARA.FIT.Stubs.Servers
{
    using System;
    using System.IO;

    public static class Program
    {
        /// <summary>
        /// Options: --stratasync-port N (8090), --address-port N (8091),
        /// --storage DIR (where uploaded files are kept; default StrataSyncFiles in the temp folder).
        /// </summary>
        public static int Main(string[] args)
        {
            int strataSyncPort = 8090, addressPort = 8091;
            string storage = Path.Combine(Path.GetTempPath(), "StrataSyncFiles");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--stratasync-port": strataSyncPort = int.Parse(args[i + 1]); break;
                    case "--address-port": addressPort = int.Parse(args[i + 1]); break;
                    case "--storage": storage = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("Unknown option {0}", args[i]);
                        return 2;
                }
            }
            using (var strataSync = new StrataSyncServer(strataSyncPort, storage))
            using (var address = new AddressLookupServer(addressPort))
            {
                Console.WriteLine("StrataSync stand-in: {0} (files in {1})", strataSync.BaseUrl, strataSync.StorageDir);
                Console.WriteLine("Address look-up stand-in: {0}", address.BaseUrl);
                Console.WriteLine("Press Enter to stop.");
                if (Console.ReadLine() == null)
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }
    }
}
