/*
 * Holds the extension code constant for the production issue interface.
 */
namespace Fensanix.Sbo.Logex.Zenlator.BusinessObjects.Definitions
{
    public class PmxExtensionCodesHOC
    {
        public const string HOC_PRODUCTION_ISSUE_INTERFACE = "PRDIS-HO";
    }
}
