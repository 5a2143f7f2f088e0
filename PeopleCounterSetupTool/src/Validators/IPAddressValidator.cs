using JaldeRix.Utilities;

namespace PeopleCounterSetupTool.Validators
{
    /// <summary>
    /// Addresses, subnet masks and gateways of the IP board are dotted quads: IPAddress.TryParse
    /// (through BlackfinGroupFunctions) alone would also take short forms such as "10.1" and IPv6.
    /// </summary>
    static class IPAddressValidator
    {
        public static bool ValidateIPAddress(string address)
        {
            return BlackfinGroupFunctions.IsValidIPAddress(address) && address.Split('.').Length == 4;
        }
    }
}
