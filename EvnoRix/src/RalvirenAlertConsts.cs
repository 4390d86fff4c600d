/*
 * Registry path and service name, shared as string constants.
 */
namespace EvnoRix
{
    public class RalvirenAlertConsts
    {

        public const string RegistryPath = "Software\\RalvirenAlert\\AlertClient";
        public const string ServiceName = "RalvirenAlertService";

    }
}
