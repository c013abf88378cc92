using Newtonsoft.Json;

namespace PeldeVan.Fhir
{
    /// <summary>
    /// A GraphQL request as posted to the API: the query text, the operation to run and its variables.
    /// </summary>
    public class GraphQLRequest
    {
        [JsonProperty("query")]
        public string Query { get; set; }

        [JsonProperty("operationName")]
        public string OperationName { get; set; }

        /// <summary>
        /// Any object Json.NET can serialize; it is posted as the "variables" member of the JSON
        /// body.
        /// </summary>
        [JsonProperty("variables")]
        public object Variables { get; set; }
    }
}
