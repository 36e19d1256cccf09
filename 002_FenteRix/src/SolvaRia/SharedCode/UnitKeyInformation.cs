/*
 * Groups a user name, a license type and two unit counts, available and consumed, as plain
 * settable properties.
 */
using System.Security.Cryptography;


namespace SolvaRia.SharedCode
{
    public class UnitKeyInformation
    {
        public string UserName { get; set; }
        public string LicenseType { get; set; }
        public int UnitAvailable { get; set; }
        public int UnitConsumed { get; set; }
    }


}
