using System;
using System.IO;
using System.Threading;
using XriConfigurationLib;

namespace TalleNia
{
    /// <summary>
    /// Starts the service with the settings file named on the command line (default: XriConfiguration.xml
    /// beside the program) and runs until stopped.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "XriConfiguration.xml");
            try
            {
                XriConfiguration.Load(path);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Cannot read the settings file {0}: {1}", path, e.GetBaseException().Message);
                return 1;
            }

            XriController.GetInstance().Start();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
