using System;
using System.Linq;
using System.Windows.Forms;

namespace FenteRix
{
	/// <summary>
	/// Start License check here.
	/// </summary>
	public static class NodeLicChk
	{
		/// <summary>
		/// Null means not yet checked; once set, every later call returns the stored result without
		/// rereading the file.
		/// </summary>
		private static bool? cachedResult = null;  // Nullable bool to store the result
                                                   // This function fetches the time key from a file.

		private static string GetTimeKeyFromFile()
		{
			string timeKeyFilePath = SolvaRia.SharedCode.SolidRevivePath.TimeKeyFile; // This is solid revive time key file path

			try
			{
				// Check if the file exists
				if (System.IO.File.Exists(timeKeyFilePath))
				{
					// Read the key from the file
					string timeKey = System.IO.File.ReadAllText(timeKeyFilePath).Trim();

					if (!string.IsNullOrEmpty(timeKey))
					{
						return timeKey;
					}
				}
				// Reached when the file is missing or holds only whitespace; both cases return
				// null.
				Logger.GLogger.LogInformation("Time key file not found or empty at " + timeKeyFilePath + ". Please ensure the file contains a valid time key.");			}
			catch (Exception ex)
			{
				Logger.GLogger.LogInformation("Error reading time key from file: " + ex.Message);
			}

			// If the file is not found or there's any issue, return null
			return null;
		}

		/// <summary>
		/// Check that Time key is valid based on checkout time.
		/// </summary>
		/// <returns></returns>
		public static bool IsTimeKeyValid()
		{
			if (cachedResult.HasValue)
			{
				return cachedResult.Value;  // Use the cached result if it's already set
			}
			string errString;
			// Fetch the Time Key from file
			string timeKey = GetTimeKeyFromFile();

			// A missing key is cached as false as well, so adding the file later has no effect
			// until the plugin reloads.
			if (string.IsNullOrEmpty(timeKey))
			{
				// If no time key found, it's not valid
				cachedResult = false;  // Cache the result
				return false;
			}

			// internal variables, do not change any logic after this line.

			bool retVal = false;
			string localMachine = System.Environment.MachineName;
			// The machine name is passed into the key decryption, so a key is accepted only on the
			// machine it matches.
			retVal = ClientInformation.IsTimeWithinLimit(ClientInformation.DecryptString(localMachine, timeKey), 2);

			if (retVal)
			{
				// The machine check runs only after the time check passes; otherwise the time-key
				// message is logged instead.
				retVal = LicenseChecker.CheckIfMachineIsValid
					(localMachine, out errString);
			}
			else
				errString = "Invalid Time Key passed";

			if (retVal == false)
			{
				Logger.GLogger.LogInformation(errString);
			}

			cachedResult = retVal;  // Cache the result for future calls
			return retVal;

		}
	}
}
