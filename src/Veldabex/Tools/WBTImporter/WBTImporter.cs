/*
 * Console entry point that reads the -v and -q switches from the command line and hands them to
 * the shared importer library instance, logging start, stop and any exception that escapes the
 * run.
 */
using System;
using System.Linq;
using log4net;
using log4net.Config;
using Veldabex.Tools.WBTImporterLibrary;

[assembly: XmlConfigurator]

namespace Veldabex.Tools.WBTImporter
{
    internal class WBTImporter
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WBTImporter));


        private static void Main(string[] args)
        {
            try
            {
                log.Info("Started");
                
                // Each switch may appear anywhere among the arguments in any letter case, and both
                // may be set together.
                bool verbose = args.Any(a => a.Equals("-v", StringComparison.InvariantCultureIgnoreCase));
                bool quiet = args.Any(a => a.Equals("-q", StringComparison.InvariantCultureIgnoreCase));
                
                WBTImporterLibrary.WBTImporterLibrary.Instance.Run(verbose, quiet);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message + " " + ex.StackTrace);
            }
            finally
            {
                log.Info("Stopped");
            }
        }
    }
}
