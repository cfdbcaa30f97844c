using Fensanix.Foundation.Data.Sbo;
using Fensanix.Sbo.Logex.Data.Extensions.Interfacing;
using Fensanix.Sbo.Logex.Zenlator.BusinessObjects.Definitions;
using Fensanix.Sbo.Logex.Zenlator.Extensions.Interfacing;
using System;
using System.Collections.Generic;
using System.IO;

namespace Fensanix.Sbo.Logex.Zenlator.Example
{
    /// <summary>
    /// Does the host's part: picks the production issue interface by its extension code and imports
    /// each file of the input folder into the company database.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The production issue interfaces by extension code, as the host's configuration registers them.
        /// </summary>
        private static readonly Dictionary<string, Func<ISboProductionIssueInterface>> s_interfaces = new Dictionary<string, Func<ISboProductionIssueInterface>>
        {
            { PmxExtensionCodesHOC.HOC_PRODUCTION_ISSUE_INTERFACE, () => new SboProductionIssueInterface() },
        };

        /// <summary>
        /// Arguments: the company database file and the input folder.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: <company database file> <input folder>");
                return 1;
            }

            using (SboConnection conn = new SboConnection(args[0]))
            {
                ISboProductionIssueInterface productionIssueInterface = s_interfaces[PmxExtensionCodesHOC.HOC_PRODUCTION_ISSUE_INTERFACE]();

                foreach (string file in productionIssueInterface.GetFiles(args[1]))
                {
                    try
                    {
                        productionIssueInterface.ImportProductionIssue(file, conn, null);
                        Console.WriteLine(String.Format("{0}: imported", Path.GetFileName(file)));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(String.Format("{0}: {1}", Path.GetFileName(file), ex.Message));
                    }
                }
            }
            return 0;
        }
    }
}
