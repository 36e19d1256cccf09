/*
 * Holds one count of available units as a plain settable integer.
 */
namespace SolvaRia.SharedCode
{
    public class UnitAvailableResponse
    {
        public int UnitAvailable { get; set; }
    }
}
