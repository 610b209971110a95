/*
 * Models the JSON exchanged with the Connect API and wraps its HTTP calls in static methods. A
 * caller looks up the company by name and then requests a token with the password grant. A 202
 * reply means a second call carrying the two-factor code is needed to get the token. The token
 * type and access token are then sent as the Authorization header to list projects and, for one
 * project ID at a time, to export its test holes, whose JSON goes to
 * ImportRSLog.ParseTestHoleList. All requests share the static protocol, server and client
 * credentials, and every method except TestConnectivity creates its own HttpClient.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DipsProject.ImportRSLog
{
    // Connect API requests/responses classes

    public class RSLogCompany
    {
        [JsonProperty("tenantId")]
        public string TenantId { get; set; } = string.Empty;

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Success and IsActive are read from the tenant lookup reply; RequestCompany returns them
        /// as sent and checks neither.
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Token reply from both the password-grant endpoint and the two-factor verify endpoint; its
    /// JSON names follow the usual OAuth token response fields.
    /// </summary>
    public class RSLogLogin
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; } = string.Empty;

        /// <summary>
        /// Text placed before the access token in the Authorization header by RequestProjectList
        /// and RequestTestHoleList.
        /// </summary>
        [JsonProperty("token_type")]
        public string TokenType { get; set; } = string.Empty;

        // How long before the token expires, in seconds
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        // The time when the token expires, in UTC
        [JsonIgnore]
        public DateTime ExpirationTime => DateTime.UtcNow.AddSeconds(ExpiresIn);
    }

    // GetProjectList response classes

    public class RSLogProject
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("title")]
        public string Title { get; set; } = string.Empty;

        [JsonProperty("number")]
        public string Number { get; set; } = string.Empty;

        [JsonProperty("clientName")]
        public string ClientName { get; set; } = string.Empty;

        [JsonProperty("clientAddress")]
        public string ClientAddress { get; set; } = string.Empty;

        // Either "Metric" or "Imperial"
        [JsonProperty("unitSystem")]
        public string UnitSystem { get; set; } = string.Empty;

        // Whether the unit system is metric
        [JsonIgnore]
        public bool IsMetric => !UnitSystem.Equals("Imperial");

        [JsonProperty("address")]
        public string Address { get; set; } = string.Empty;

        /// <summary>
        /// Nullable, so a missing or JSON-null coordinate stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public double? Longitude { get; set; }

        [JsonProperty("coordinateSystem")]
        public string CoordinateSystem { get; set; } = string.Empty;

        /// <summary>
        /// UTMNumber is a nullable number while UTMZone stays the server's string.
        /// </summary>
        [JsonProperty("utmNumber")]
        public int? UTMNumber { get; set; }

        [JsonProperty("utmZone")]
        public string UTMZone { get; set; } = string.Empty;

        [JsonProperty("notes")]
        public string Notes { get; set; } = string.Empty;

        /// <summary>
        /// Null when the server omits the count.
        /// </summary>
        [JsonProperty("totalTestholes")]
        public int? TotalTestholes { get; set; }
    }

    // GetTestHoleList response classes

    public class RSLogTestHole
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        // Either "Blasthole" or "Drill Hole"
        [JsonProperty("testHoleType")]
        public string TestHoleType { get; set; } = string.Empty;

        // Whether the test hole type is a drill hole
        [JsonIgnore]
        public bool IsDrillHole => TestHoleType == "Drill Hole";

        // "(Date | Time)" year-month-day e.g. "2025-06-17" | 24-hour clock e.g. "16:16:00"
        [JsonProperty("startDate")]
        public string StartDate { get; set; } = string.Empty;

        /// <summary>
        /// Depth and the position fields below are nullable, so any of them may be absent for a
        /// given hole.
        /// </summary>
        [JsonProperty("depth")]
        public double? Depth { get; set; }

        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public double? Longitude { get; set; }

        /// <summary>
        /// Easting and Northing are held alongside Latitude and Longitude; either pair may be null
        /// independently.
        /// </summary>
        [JsonProperty("easting")]
        public double? Easting { get; set; }

        [JsonProperty("northing")]
        public double? Northing { get; set; }

        [JsonProperty("elevation")]
        public double? Elevation { get; set; }

        /// <summary>
        /// The JSON field is "trendAzimuth" but the property is named Trend.
        /// </summary>
        [JsonProperty("trendAzimuth")]
        public double? Trend { get; set; }

        [JsonProperty("plunge")]
        public double? Plunge { get; set; }

        // Either "Simple Plumbness" or "Verticality Survey"
        [JsonProperty("verticalityType")]
        public string VerticalityType { get; set; } = string.Empty;

        // Whether the vertically type is simple plumbness
        [JsonIgnore]
        public bool IsLinear => VerticalityType == "Simple Plumbness";

        /// <summary>
        /// Null, not an empty list, when the field is absent from the reply.
        /// </summary>
        [JsonProperty("discontinuities")]
        public List<RSLogDiscontinuity>? Discontinuities { get; set; }

        // Optional parameters for verticality log importing
        [JsonProperty("boreholeSurveys")]
        public List<RSLogSurvey>? Surveys { get; set; }

        // Extension data for handling unknown/future fields
        [JsonExtensionData]
        public Dictionary<string, JToken>? ExtensionData { get; set; }
    }

    /// <summary>
    /// One feature logged along a test hole; Depth, Alpha and Beta are nullable numbers and the
    /// descriptive fields keep the server's text unparsed.
    /// </summary>
    public class RSLogDiscontinuity
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("depth")]
        public double? Depth { get; set; }

        [JsonProperty("alpha")]
        public double? Alpha { get; set; }

        [JsonProperty("beta")]
        public double? Beta { get; set; }

        [JsonProperty("jconRMR76")]
        public string JconRMR76 { get; set; } = string.Empty;

        [JsonProperty("defectType")]
        public string DefectType { get; set; } = string.Empty;

        [JsonProperty("roughness")]
        public string Roughness { get; set; } = string.Empty;

        [JsonProperty("shape")]
        public string Shape { get; set; } = string.Empty;

        [JsonProperty("infillType")]
        public string InfillType { get; set; } = string.Empty;

        [JsonProperty("infillCharacter")]
        public string InfillCharacter { get; set; } = string.Empty;

        /// <summary>
        /// Kept as a string, so any unit or wording in the reply comes through untouched.
        /// </summary>
        [JsonProperty("infillThickness")]
        public string InfillThickness { get; set; } = string.Empty;
    }

    // Optional parameters for verticality log importing

    public class RSLogSurvey
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("title")]
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// IsVerticalityLog compares this text exactly and case-sensitively against "Verticality
        /// Log"; other survey types keep their own text.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;

        // Whether the borehole survey type is a verticality log
        [JsonIgnore]
        public bool IsVerticalityLog => Type == "Verticality Log";

        /// <summary>
        /// Null when the survey carries no data block.
        /// </summary>
        [JsonProperty("data")]
        public RSLogSurveyData? Data { get; set; }
    }

    /// <summary>
    /// Both lists are nullable and stay null when their JSON fields are missing.
    /// </summary>
    public class RSLogSurveyData
    {
        [JsonProperty("header")]
        public List<RSLogSurveyHeader>? Headers { get; set; }

        [JsonProperty("dataObject")]
        public List<RSLogSurveyDataObject>? DataObjects { get; set; }
    }

    public class RSLogSurveyHeader
    {
        [JsonProperty("data")]
        public string Data { get; set; } = string.Empty;

        [JsonProperty("title")]
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// A missing field leaves Visible at false, the bool default.
        /// </summary>
        [JsonProperty("visible")]
        public bool Visible { get; set; }
    }

    /// <summary>
    /// Distance, Trend and Plunge arrive as nullable strings rather than numbers, so a consumer has
    /// to parse them; each is null when missing or JSON null.
    /// </summary>
    public class RSLogSurveyDataObject
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("distance")]
        public string? Distance { get; set; }

        [JsonProperty("trend")]
        public string? Trend { get; set; }

        [JsonProperty("plunge")]
        public string? Plunge { get; set; }
    }

    // FetchTestHoleList
    public class RSLogAPIClient
    {
        // Connect API protocol
        public static string ClientID = "<client-id>";
        public static string ClientSecret = "<client-secret>";
        /// <summary>
        /// Bare host without a scheme, because Protocol is prepended to every server string when
        /// request URIs are built.
        /// </summary>
        public static string DefaultRSLogServer = "www.fieldserver.example";
        /// <summary>
        /// Prepended in every request, e.g. Protocol + server + "/api/connect/token"; as a writable
        /// static, changing it affects all later calls.
        /// </summary>
        public static string Protocol = "https://";

        /// <summary>
        /// Only 200 counts; a 201, 204 or other 2xx reply is treated as failure by RequestCompany,
        /// RequestProjectList and RequestTestHoleList.
        /// </summary>
        private static bool IsSuccessful(HttpStatusCode statusCode)
        {
            return statusCode == HttpStatusCode.OK;
        }

        public static async Task<bool> TestConnectivity(string rsLogServer, HttpClient httpClient)
        {
            try
            {
                // These settings change the caller's client and remain in place after this method
                // returns.
                httpClient.Timeout = TimeSpan.FromSeconds(10);
                httpClient.DefaultRequestHeaders.Clear();

                // A second 10-second limit through the token, alongside the client timeout.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                var response = await httpClient.GetAsync(Protocol + rsLogServer, cts.Token).ConfigureAwait(false);
                // A 404 still counts as reachable: the server answered even if its root path has
                // nothing to serve.
                return response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound;
            }
            catch (Exception)
            {
                // Every exception, whether DNS failure, timeout or cancellation, reports as
                // unreachable.
                return false;
            }
        }

        /// <summary>
        /// Requests a company by name from the Connect API.
        /// </summary>
        /// <param name="rsLogServer">The RSLog server URL</param>
        /// <param name="company">The name of the company to request</param>
        /// <returns>The requested company</returns>
        public static async Task<RSLogCompany?> RequestCompany(string rsLogServer, string company)
        {
            // Protocol GetCompanyRequest
            var requestUri = new Uri(Protocol + rsLogServer + "/api/abp/multi-tenancy/tenants/by-name/" + company);
            // A new client per call with a 30-second limit.
            var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(30);
            httpClient.DefaultRequestHeaders.Clear();

            // No try/catch here, so network errors and timeouts reach the caller as thrown, unlike
            // the login methods, which rewrap them.
            var response = await httpClient.GetAsync(requestUri).ConfigureAwait(false);
            // Handle responses
            var response_body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // Any non-200 status, e.g. 404 or 500, gives null, so the caller sees the same result
            // for both.
            if (IsSuccessful(response.StatusCode))
            {
                // A body of JSON null deserializes to null as well.
                return JsonConvert.DeserializeObject<RSLogCompany>(response_body);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Requests a login token using provided credentials from the Connect API.
        /// </summary>
        /// <param name="rsLogServer">The RSLog server URL</param>
        /// <param name="tenant">The tenant object from the request company response</param>
        /// <param name="username">The username for authentication</param>
        /// <param name="password">The password for authentication</param>
        /// <returns>A tuple containing the login response framework object and a boolean indicating if two factor authentication is required</returns>
        public static async Task<(RSLogLogin, bool)> RequestLogin(string rsLogServer, string tenant, string company, string username, string password)
        {
            // No Timeout is set, so the client keeps its default and the 30-second token below is
            // what limits the request.
            var httpClient = new HttpClient();

            var requestUri = new Uri(Protocol + rsLogServer + "/api/connect/token");
            // Client credentials and the password grant, followed by the user's username, password
            // and company, sent as a form-urlencoded body.
            var parameters = new List<KeyValuePair<string, string>>()
            {
                // Protocol RequestConnectTokenForPassword
                new("client_id", ClientID),
                new("client_secret", ClientSecret),
                new("grant_type", "password"),

                // Parameters RequestConnectTokenForPassword
                new("username", username),
                new("password", password),
                new("company", company)
            };

            httpClient.DefaultRequestHeaders.Clear();

            using (var content = new FormUrlEncodedContent(parameters))
            {
                content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

                HttpResponseMessage response;
                try
                {
                    // The token is disposed when the try block ends, after PostAsync has
                    // completed.
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                    response = await httpClient.PostAsync(requestUri, content, cts.Token).ConfigureAwait(false);
                }
                catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
                {
                    // Reached when the inner exception is a TimeoutException, as HttpClient uses
                    // when its own Timeout elapses; this filtered catch must stay ahead of the
                    // unfiltered one below.
                    throw new Exception("Request timed out. Please check your internet connection and try again.");
                }
                catch (TaskCanceledException)
                {
                    // Covers other cancellations, such as the 30-second token above firing.
                    throw new Exception("Request was cancelled or timed out.");
                }
                catch (HttpRequestException ex)
                {
                    // Failures such as DNS errors or refused connections, with the original
                    // message kept.
                    throw new Exception($"Network error: {ex.Message}. Please check your internet connection.");
                }
                catch (Exception ex)
                {
                    // Any other exception is rewrapped; only its message survives, not its type or
                    // stack trace.
                    throw new Exception($"Unexpected error during request: {ex.Message}");
                }

                bool twoFactorAuthenticationRequired = false;
                // 200 means the token was issued; 202 means the server wants a two-factor code,
                // and the caller then has to call RequestLoginTwoFactorAuthentication with the
                // same credentials plus the code.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    twoFactorAuthenticationRequired = false;
                }
                else if (response.StatusCode == HttpStatusCode.Accepted) // Request to input two factor authentication
                {
                    twoFactorAuthenticationRequired = true;
                }
                else
                {
                    // Any other status, e.g. 400 or 401 for rejected credentials, throws with the
                    // status name and the reason phrase.
                    throw new Exception($"Error: {response.StatusCode}, Details: {response.ReasonPhrase}");
                }

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The body is parsed for both 200 and 202; fields missing from it keep their
                // defaults, empty strings and ExpiresIn 0.
                var result = JsonConvert.DeserializeObject<RSLogLogin>(json);

                return (result!, twoFactorAuthenticationRequired);
            }
        }

        /// <summary>
        /// Requests two factor authentication for login using provided credentials and two factor code from the Connect API.
        /// </summary>
        /// <param name="rsLogServer">The RSLog server URL</param>
        /// <param name="tenant">The tenant object from the request company response</param>
        /// <param name="username">The username for authentication</param>
        /// <param name="password">The password for authentication</param>
        /// <param name="twoFactorCode">The two factor authentication code</param>
        /// <returns>The login response framework object</returns>
        /// <exception cref="Exception"></exception>
        public static async Task<RSLogLogin?> RequestLoginTwoFactorAuthentication(string rsLogServer, string tenant, string company, string username, string password, string twoFactorCode)
        {
            // Same form fields as RequestLogin plus twoFactorCode, posted to the verify endpoint
            // with the same timeout and exception rewrapping.
            var httpClient = new HttpClient();

            var requestUri = new Uri(Protocol + rsLogServer + "/api/connect/verify");
            var parameters = new List<KeyValuePair<string, string>>()
            {
                // Protocol RequestConnectVerifyForPassword
                new("client_id", ClientID),
                new("client_secret", ClientSecret),
                new("grant_type", "password"),

                // Parameters RequestConnectVerifyForPassword
                new("username", username),
                new("password", password),
                new("company", company),
                new("twoFactorCode", twoFactorCode)
            };

            httpClient.DefaultRequestHeaders.Clear();

            using (var content = new FormUrlEncodedContent(parameters))
            {
                content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

                HttpResponseMessage response;
                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                    response = await httpClient.PostAsync(requestUri, content, cts.Token).ConfigureAwait(false);
                }
                catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
                {
                    throw new Exception("Request timed out. Please check your internet connection and try again.");
                }
                catch (TaskCanceledException)
                {
                    throw new Exception("Request was cancelled or timed out.");
                }
                catch (HttpRequestException ex)
                {
                    throw new Exception($"Network error: {ex.Message}. Please check your internet connection.");
                }
                catch (Exception ex)
                {
                    throw new Exception($"Unexpected error during request: {ex.Message}");
                }
                // Only 200 is accepted here; a 202 or any other status throws.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception($"Error: {response.StatusCode}, Details: {response.ReasonPhrase}");
                }

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var result = JsonConvert.DeserializeObject<RSLogLogin>(json);

                // May be null when the body is JSON null.
                return result;
            }
        }

        // GetProjectList
        /// <summary>
        /// Requests a list of projects from the Connect API.
        /// </summary>
        /// <param name="rsLogServer">The RSLog server URL</param>
        /// <param name="tokenType">The token prefix for the authentication token e.g. "Bearer"</param>
        /// <param name="accessToken">The authentication token value</param>
        /// <returns>A list of projects or null if the request fails</returns>
        public static async Task<List<RSLogProject>?> RequestProjectList(string rsLogServer, string tokenType, string accessToken)
        {
            // Protocol ProjectRequest
            var requestUri = new Uri(Protocol + rsLogServer + @"/v3/export/all-projects");
            var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(30);
            httpClient.DefaultRequestHeaders.Clear();
            // Built as tokenType, a space, then accessToken, e.g. "Bearer" followed by the token,
            // and added as a raw header value.
            httpClient.DefaultRequestHeaders.Add("Authorization", tokenType + " " + accessToken);

            // Exceptions from the request are not caught here and reach the caller.
            var response = await httpClient.GetAsync(requestUri).ConfigureAwait(false);
            // Handle responses
            var response_body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (IsSuccessful(response.StatusCode))
            {
                // The body is expected to be a JSON array of projects.
                return JsonConvert.DeserializeObject<List<RSLogProject>>(response_body);
            }
            else
            {
                return null;
            }
        }

        // GetTestHoleList
        /// <summary>
        /// Requests a list of test holes by project IDs from the Connect API.
        /// </summary>
        /// <param name="rsLogServer">The RSLog server URL</param>
        /// <param name="tokenType">The token prefix for the authentication token e.g. "Bearer"</param>
        /// <param name="accessToken">The authentication token value</param>
        /// <param name="projectID">The project ID to request test holes for</param>
        /// <returns>A list of test holes or null if the request fails</returns>
        public static async Task<List<RSLogTestHole>?> RequestTestHoleList(string rsLogServer, string tokenType, string accessToken, string projectID)
        {
            var requestUri = new Uri(Protocol + rsLogServer + "/v3/project/export");
            // The ID is wrapped in a one-element array, e.g. "p1" is sent as ["p1"].
            string serializedContent = JsonConvert.SerializeObject(new string[] { projectID });
            var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(30);
            httpClient.DefaultRequestHeaders.Clear();

            // A using declaration: the braces after it only form a block, and content is disposed
            // when the method returns.
            using var content = new StringContent(serializedContent, Encoding.UTF8, "application/json");
            {
                // Protocol TestHoleRequest
                httpClient.DefaultRequestHeaders.Add("Authorization", tokenType + " " + accessToken);
                var response = await httpClient.PostAsync(requestUri, content).ConfigureAwait(false);
                var response_body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (IsSuccessful(response.StatusCode))
                {
                    var data = response_body;
                    // JArray.Parse throws if the body is not a JSON array.
                    JArray parsedData = JArray.Parse(data);
                    // The first element holds the one requested project; an empty array yields
                    // null, which is what gets passed on.
                    JToken projectData = parsedData.FirstOrDefault()!;

                    // Turning the project JSON into test holes is left to
                    // ImportRSLog.ParseTestHoleList.
                    return ImportRSLog.ParseTestHoleList(projectData);
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
