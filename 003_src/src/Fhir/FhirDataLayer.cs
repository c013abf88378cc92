/*
 * Sends GraphQL requests as JSON POSTs over one shared HttpClient and turns each reply into a
 * GraphQLResponse holding the data token and an error LogEvent. InitGraphQL must run first to
 * create the client, endpoint and serializer settings. In demo sessions it returns early, so the
 * client stays null and the header and token setters do nothing. SetAccessToken swaps the bearer
 * header and restarts the transaction queue inherited from DataTransMan. PreTransaction stamps the
 * current patient on patient transactions. ExecRequest posts and hands the body to ProcessJson,
 * which uses CheckUnauthorized to turn GraphQL errors into an auth-error code or a ticket.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VelriRen.App;
using VelriRen.Log;
using VelriRen.Session;

namespace PeldeVan.Fhir
{
    public class FhirDataLayer : DataTransMan
    {
        /// <summary>
        /// CheckUnauthorized returns this marker when it finds an auth failure without a ticket.
        /// ProcessJson compares against it to decide whether Error.Event receives a ticket.
        /// </summary>
        public const string AUTH_ERROR = "unauthorized";

        /// <summary>
        /// Log level checked before dumping the full request and response JSON in ExecRequest.
        /// </summary>
        public const int LOG_VERBOSE = 0;

        /// <summary>
        /// Created by InitGraphQL. Every public setter checks it for null before touching headers.
        /// </summary>
        protected HttpClient client;
        protected string endpointUrl;
        /// <summary>
        /// Copied into IPatientTrans transactions by PreTransaction. It is replaced only through
        /// SetPatient.
        /// </summary>
        protected string patientId;
        /// <summary>
        /// Null members are left out of the request body, and enums are written as their names
        /// rather than numbers.
        /// </summary>
        protected JsonSerializerSettings serializeSettings;

        public FhirDataLayer(string name, Logger l, SessionAuth session) : 
            base(name, l, session) {}

        /// <summary>
        /// A repeated call builds a new HttpClient, so any headers set earlier through
        /// SetGraphQLHeaders are lost.
        /// </summary>
        public virtual void InitGraphQL(string url, string service=null, string role=null)
        {
            if (session.IsDemo)
            {
                // Don't need to set up GraphQL.
                return;
            }

            log.Info("Creating graphQLClient for endpoint $", url);
            client = new HttpClient();
            endpointUrl = url;
            serializeSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Converters = new List<JsonConverter>()
                {
                    new StringEnumConverter()
                }
            };

            // The service and role headers are only added when given. SetGraphQLHeaders can
            // replace them later.
            if (service != null)
            {
                client.DefaultRequestHeaders.Add("rpm-service", service);
            }
            if (role != null)
            {
                client.DefaultRequestHeaders.Add("rpm-role", role);
            }

            // A token the session already holds is attached now. Tokens obtained later arrive
            // through SetAccessToken.
            if (session.AccessToken != null)
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", session.AccessToken);
            }
        }
        
        public virtual void SetGraphQLHeaders(string service, string role = null)
        {
            if (client != null)
            {
                if (service != null)
                {
                    log.Debug("GraphQLClient header rpm-service set to $", service);
                    // Remove comes before Add because HttpHeaders.Add appends a further value
                    // instead of replacing the existing one.
                    client.DefaultRequestHeaders.Remove("rpm-service");
                    client.DefaultRequestHeaders.Add("rpm-service", service);
                }
                if (role != null)
                {
                    log.Debug("GraphQLClient header rpm-role set to $", role);
                    client.DefaultRequestHeaders.Remove("rpm-role");
                    client.DefaultRequestHeaders.Add("rpm-role", role);
                }
            }
        }

        public override void SetAccessToken(string newToken)
        {
            if (client != null)
            {
                // A null token drops the Authorization header, so later requests would go out
                // without credentials.
                if (newToken == null)
                {
                    log.Warn("No authentication token - can't execute transactions");
                    client.DefaultRequestHeaders.Authorization = null;
                    Status = 2;
                }
                else
                {
                    log.Info("New authentication token");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", newToken);
                    Status = 3;
                    // ExecuteTransactions runs only when something is queued and the first queued
                    // transaction is not already active.
                    if (transQueue.Count > 0 && !transQueue.Peek().IsActive())
                    {
                        ExecuteTransactions();
                    }
                }
            }
        }

        public void SetPatient(string patientId)
        {
            // Queued transactions are removed before the ID changes, so none of them reaches
            // PreTransaction and picks up the new patient.
            RemoveTransactions();
            this.patientId = patientId;
        }

        protected override void PreTransaction(Transaction t)
        {
            // Only transactions implementing IPatientTrans receive the patient ID; all others pass
            // through unchanged.
            if (t is IPatientTrans transPat)
            {
                transPat.PatientId = patientId;
            }
        }

        public virtual async Task<GraphQLResponse> ExecRequest(GraphQLRequest request, CancellationToken ct)
        {
            // The response is named after the request's operation, which is the name ProcessJson
            // uses in its error log.
            GraphQLResponse result = new GraphQLResponse(request.OperationName);
            string jsonStr = JsonConvert.SerializeObject(request, serializeSettings);
            if (log.IsLevel(LOG_VERBOSE)) log.Log(LOG_VERBOSE, jsonStr);
            var content = new StringContent(jsonStr, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(endpointUrl, content, ct);
            if (response.IsSuccessStatusCode)
            {
                log.Debug("GraphQL HTTP successful");
            }
            else
            {
                log.Error("GraphQL HTTP error #", null, (int)response.StatusCode);
                if (response.ReasonPhrase != null)
                {
                    result.Error = new LogEvent(null, null, response.ReasonPhrase, Transaction.RESULT_ERROR);
                }
                else
                {
                    result.Error = new LogEvent(null, null, "HTTP transaction failed with code " + response.StatusCode.ToString(), Transaction.RESULT_ERROR);
                }
                result.Error.IsError = true;
                // Marking 401 and 403 with RESULT_AUTH_ERROR lets ProcessJson keep that code even
                // when the error body is not JSON.
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized || response.StatusCode == System.Net.HttpStatusCode.Forbidden) result.Error.Code = Transaction.RESULT_AUTH_ERROR;
            }
            // The body is read even after an HTTP failure, so GraphQL errors in it can still
            // refine result.Error.
            string resultJson = await response.Content.ReadAsStringAsync();
            if (log.IsLevel(LOG_VERBOSE)) log.Log(LOG_VERBOSE, resultJson);
            ProcessJson(resultJson, result);
            return result;
        }

        protected virtual void ProcessJson(string json, GraphQLResponse result)
        {
            JObject jo;
            try
            {
                // DateParseHandling.None keeps date-like strings as raw text, so later ToObject
                // calls see the values exactly as sent.
                jo = JObject.Load(new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None });
            }
            catch (JsonReaderException e)
            {
                log.Error("Parsing JSON response failed with Exception", e);
                // An auth error from the HTTP status is kept over the parse failure. Any other
                // result gets the "Invalid JSON response" event.
                if (result.Error?.Code != Transaction.RESULT_AUTH_ERROR) result.Error = new LogEvent(null, null, e, "Invalid JSON response", Transaction.RESULT_ERROR);
                return;
            }

            // Data is stored even when errors are present, so callers can get partial data
            // together with an error. It is null when the reply has no "data" member.
            result.Data = jo["data"];
            JToken errors = jo["errors"];
            if (errors != null)
            {
                if (result.Error == null)
                {
                    // An error event already created for an HTTP failure is reused here, so its
                    // code survives.
                    result.Error = new LogEvent(null, "", null, "", Transaction.RESULT_ERROR);
                }
                JArray errArr = (JArray)errors;
                string authProblem = null;
                foreach (JToken err in errArr)
                {
                    if (log.IsWarn())
                    {
                        log.Warn(err.ToString());
                    }
                    // Once an auth problem is found, later entries are only logged. Before that,
                    // each error's message overwrites Content, so with messages "a" then "b" and
                    // no auth problem, Content ends as "b".
                    if (authProblem == null) authProblem = CheckUnauthorized(err);
                    if (authProblem == null)
                    {
                        string message = err.Value<string>("message");
                        if (message != null)
                        {
                            log.Error("GraphQL error: $", message);
                            result.Error.Content = message;
                        }
                    }
                }
                if (authProblem == null)
                {
                    log.Error("GraphQL query $ returned # errors", result.Name, errArr.Count);
                    log.Info("No authorization issue found in error");
                }
                else
                {
                    // The auth outcome overrides any message copied earlier and any HTTP error
                    // code.
                    result.Error.Content = "User not authorized";
                    result.Error.Code = Transaction.RESULT_AUTH_ERROR;
                    // Any value other than the marker is a ticket from CheckUnauthorized, handed
                    // to the caller in Error.Event.
                    if (authProblem != AUTH_ERROR)
                        result.Error.Event = authProblem;
                }
            }
        }

        /// <summary>
        /// Returns null when the error is not about authorization, AUTH_ERROR when it is, or a
        /// ticket string when the extensions carry one. The extensions check runs second and can
        /// overwrite the message result. For example, extensions {code: "UNAUTHORIZED", exception:
        /// {ticket: "t1"}} returns "t1", while the same input without a ticket returns AUTH_ERROR.
        /// </summary>
        protected string CheckUnauthorized(JToken err)
        {
            string authProblem = null;

            // This is old method, only seems to appear in errors from Hasura
            string message = err.Value<string>("message");
            // The message is compared without regard to case, so "Unauthorized" and "UNAUTHORIZED"
            // both match.
            if (message != null && message.Equals(AUTH_ERROR, StringComparison.OrdinalIgnoreCase))
            {
                authProblem = AUTH_ERROR;
            }

            // Keycloak PEP / Spring gets here
            JToken extensions = err["extensions"];
            if (extensions != null && extensions.Value<string>("code") == "UNAUTHORIZED")
            {
                authProblem = AUTH_ERROR;
                JToken exception = extensions["exception"];
                if (exception != null)
                {
                    log.Debug("Found exception extension in error");
                    authProblem = exception.Value<string>("ticket");
                    if (authProblem == null)
                    {
                        authProblem = AUTH_ERROR;
                    }
                }
            }
            return authProblem;
        }
    }

    /// <summary>
    /// Result of one ExecRequest call. Error stays null only when neither the HTTP status nor the
    /// GraphQL body reported a problem. Data can be null with or without an error.
    /// </summary>
    public class GraphQLResponse
    {
        public readonly string Name;
        public LogEvent Error { get; set; }
        public JToken Data { get; set; }

        public GraphQLResponse(string name)
        {
            this.Name = name;
        }
    }
}
