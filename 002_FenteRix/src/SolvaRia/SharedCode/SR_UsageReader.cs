/*
 * Talks to a remote usage service over HTTP for a unit key kept in a local file. Each call builds
 * a URL from FunctionBaseUrl, an endpoint name and that endpoint's code query value, then reads or
 * posts JSON through Newtonsoft.Json. The GET calls put the unit key in the path, and the POST
 * calls put it in the JSON body. All calls share one static HttpClient and the cached UnitKey, and
 * a non-success status reaches the caller as an exception.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;


namespace SolvaRia.SharedCode
{
    public static class SR_UsageReader
    {
        /// <summary>
        /// One client serves every request, so connections are reused instead of being opened for
        /// each call.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// The service's address; the SR_USAGE_URL environment setting points it elsewhere.
        /// </summary>
        public static readonly string FunctionBaseUrl = Environment.GetEnvironmentVariable("SR_USAGE_URL") ?? "https://usagetracker.example/api/";

        /// <summary>
        /// Each constant is sent as the code query value for its matching endpoint below.
        /// </summary>
        public const string GetUnitAvailable_KEY = "<GET_UNIT_AVAILABLE_KEY>";
        public const string IncrementUnitConsumed_KEY = "<INCREMENT_UNIT_CONSUMED_KEY>";
        public const string LogUsageInfo_KEY = "<LOG_USAGE_INFO_KEY>";
        public const string DisplayUsageHistory_KEY = "<DISPLAY_USAGE_HISTORY_KEY>";
        public const string GetUnitKeyInformation_KEY = "<GET_UNIT_KEY_INFORMATION_KEY>";


        /// <summary>
        /// Cache behind UnitKey; it stays null until the file is read or a value is set.
        /// </summary>
        private static string _unitKey;

        public static string UnitKey
        {
            // Reads the file only while the cache is null or empty, so after one non-empty read,
            // later edits to the file are not seen; an empty file leaves the cache empty and is
            // read again next time, and a missing file yields null.
            get
            {
                if (string.IsNullOrEmpty(_unitKey) && File.Exists(SolidRevivePath.LicenseKeyFile))
                {
                    _unitKey = File.ReadAllText(SolidRevivePath.LicenseKeyFile);
                }
                return _unitKey;
            }
            set
            {
                _unitKey = value;
                // Setting also writes the value to the file on every set, so it lasts across
                // restarts.
                File.WriteAllText(SolidRevivePath.LicenseKeyFile, _unitKey);
            }
        }

        public static async Task<int> GetUnitAvailableAsync()
        {
            // FunctionBaseUrl must end in a slash, since endpoint names are appended directly:
            // with a base ending in api/ and key K, the path becomes api/GetUnitAvailable/K.
            var url = $"{FunctionBaseUrl}GetUnitAvailable/{UnitKey}?code={GetUnitAvailable_KEY}";
            var response = await client.GetAsync(url).ConfigureAwait(false);
            // Throws on any non-2xx status before the body is parsed.
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Only the UnitAvailable field of the reply is returned.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<UnitAvailableResponse>(content).UnitAvailable;
        }

        public static async Task IncrementUnitConsumedAsync(int unitConsumed)
        {
            // The anonymous object's property names become the JSON field names the service
            // receives.
            var requestData = new { UnitKey = UnitKey, UnitConsumed = unitConsumed };
            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(requestData), System.Text.Encoding.UTF8, "application/json");
            var url = $"{FunctionBaseUrl}IncrementUnitConsumed?code={IncrementUnitConsumed_KEY}";
            var response = await client.PostAsync(url, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }

        public static async Task LogUsageInfoAsync(string logString, int noOfUnits, string opName)
        {
            var requestData = new { UnitKey = UnitKey, LogString = logString, NoOfUnits = noOfUnits, OpName = opName };
            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(requestData), System.Text.Encoding.UTF8, "application/json");
            var url = $"{FunctionBaseUrl}LogUsageInfo?code={LogUsageInfo_KEY}";
            var response = await client.PostAsync(url, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }

        public static async Task<List<UsageHistory>> DisplayUsageHistoryAsync()
        {
            var url = $"{FunctionBaseUrl}DisplayUsageHistory/{UnitKey}?code={DisplayUsageHistory_KEY}";
            var response = await client.GetAsync(url).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // A JSON null body deserializes to null rather than an empty list.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<UsageHistory>>(content);
        }

        public static async Task<UnitKeyInformation> GetUnitKeyInformationAsync()
        {
            var url = $"{FunctionBaseUrl}GetUnitKeyInformation/{UnitKey}?code={GetUnitKeyInformation_KEY}";
            var response = await client.GetAsync(url).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<UnitKeyInformation>(content);
        }
    }

}
