// Stand-in for the node licence library (LicenseChecker, ClientInformation), which can't be had
// here. It always refuses: no key, date, machine or setting passes it.

/// <summary>
/// The licence server's checks; every one refuses.
/// </summary>
public static class LicenseChecker
{
    public static bool CheckIfMachineIsValid(string machineName, out string message)
    {
        message = "Licence refused for " + machineName + ": no licence server here.";
        return false;
    }

    public static bool CheckIfCanUse(string clientName, out string message)
    {
        return CheckIfMachineIsValid(clientName, out message);
    }
}

/// <summary>
/// The time key's reader; no key decrypts and no time is within the limit.
/// </summary>
public static class ClientInformation
{
    public static string DecryptString(string machineName, string timeKey)
    {
        return string.Empty;
    }

    public static bool IsTimeWithinLimit(string decryptedKey, int days)
    {
        return false;
    }
}
