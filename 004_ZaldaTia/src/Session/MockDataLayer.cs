/*
 * Stands in for the FHIR data layer by answering GraphQL requests from JSON files packaged with
 * the app instead of a server. The setup and token overrides do nothing; ExecRequest waits
 * TRANS_DELAY, reads the file named after the request's operation and hands its text to
 * ProcessJson to fill the response.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using VelriRen.Data;
using VelriRen.Log;
using VelriRen.Session;
using PeldeVan.Fhir;

namespace ZaldaTia.Session
{
	/// <summary>
	/// Implement a mock data layer to run the App facade without a server
	/// </summary>
	public class MockDataLayer : FhirDataLayer
    {
		/// <summary>
		/// Delay in milliseconds before each mock response.
		/// </summary>
		public static readonly int TRANS_DELAY = 1000;

		public MockDataLayer(string name, Logger l, SessionAuth session) : base(name, l, session)
		{
		}


		public override void InitGraphQL(string url, string service = null, string role = null)
		{
		}


		public override void SetGraphQLHeaders(string service, string role = null)
		{
		}


		public override void SetAccessToken(string newToken)
		{
		}


		public override async Task<GraphQLResponse> ExecRequest(GraphQLRequest request, CancellationToken ct)
		{
			GraphQLResponse response = new GraphQLResponse(request.OperationName);
			// Example: OperationName "getPatient" reads "responses/getPatient.json".
			string file = "responses/" + request.OperationName + ".json";
			log.Debug("Read GraphQL response from file $", file);

			// Artificial delay
			await Task.Delay(TRANS_DELAY, ct);

			using (Stream s = await FileSystem.OpenAppPackageFileAsync(file))
			{
				using (StreamReader r = new StreamReader(s))
				{
					string json = await r.ReadToEndAsync();
					if (log.IsLevel(Logger.LOG_TRACE)) log.Log(Logger.LOG_TRACE, json);
					ProcessJson(json, response);
				}
			}

			return response;
		}
	}
}
