// Stand-in for the deployment hub (the list of deployments) and a deployment's API (its /deployment description).
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Dralavan.Servers
{
    public sealed partial class LocalServers
    {
        public const string DEPLOYMENTS_PATH = "/deployments-v5.yaml";
        public const string DEPLOYMENT_NAME = "Local Care";
        public const string SERVICE_PROVIDER = "Dralavan";
        public const string SERVICE_ID = "care-north";
        public const string SERVICE_NAME = "Care North";
        public const string SERVICE_CODE = "4711";
        public const string SERVICE2_ID = "care-south";
        public const string SERVICE2_NAME = "Care South";
        public const string SERVICE2_CODE = "4712";
        public const string PATIENT_API_VERSION = "5";
        /// <summary>Path of the listed deployment that is out of service (its description answers 503)</summary>
        public const string CLOSED_PATH = "/closed";

        /// <summary>The list of deployments (JSON, although the name says YAML)</summary>
        public string DeploymentsUrl => BaseUrl + DEPLOYMENTS_PATH;

        /// <summary>URL of the listed deployment that is out of service</summary>
        public string ClosedDeploymentUrl => BaseUrl + CLOSED_PATH;

        /// <summary>The service's web app (frontendURL); its GraphQL API is under personnelapi/</summary>
        public string FrontendUrl => BaseUrl + "/web/";

        private void MapDeployments()
        {
            Map(DEPLOYMENTS_PATH, ServeDeploymentList);
            Map("/deployment", ServeDeployment);
            Map(CLOSED_PATH, ctx => WriteJson(ctx, 503, new { error = "Service unavailable" }));
        }

        /// Read by ZaldaTia GetDeployments: url, name, serviceProvider, online, status/LANGUAGE
        private Task ServeDeploymentList(HttpListenerContext ctx)
        {
            object[] list =
            {
                new Dictionary<string, object>
                {
                    ["url"] = BaseUrl,
                    ["name"] = DEPLOYMENT_NAME,
                    ["serviceProvider"] = SERVICE_PROVIDER,
                    ["online"] = true
                },
                new Dictionary<string, object>
                {
                    ["url"] = ClosedDeploymentUrl,
                    ["name"] = "Closed Care",
                    ["serviceProvider"] = SERVICE_PROVIDER,
                    ["online"] = false,
                    ["status"] = new Dictionary<string, string> { ["en"] = "Closed for maintenance", ["nb"] = "Stengt for vedlikehold" }
                }
            };
            return WriteJson(ctx, 200, new Dictionary<string, object> { ["deployments"] = list });
        }

        /// Read by ZaldaTia GetDeploymentDesc: deploymentName, patientApiVersion, services (ParseServices)
        private Task ServeDeployment(HttpListenerContext ctx)
        {
            object[] services =
            {
                new Dictionary<string, object>
                {
                    ["id"] = SERVICE_ID, ["name"] = SERVICE_NAME, ["dialoggCode"] = SERVICE_CODE,
                    ["frontendURL"] = FrontendUrl, ["authURL"] = AuthUrl
                },
                new Dictionary<string, object>
                {
                    ["id"] = SERVICE2_ID, ["name"] = SERVICE2_NAME, ["dialoggCode"] = SERVICE2_CODE,
                    ["frontendURL"] = FrontendUrl, ["authURL"] = AuthUrl
                }
            };
            return WriteJson(ctx, 200, new Dictionary<string, object>
            {
                ["deploymentName"] = DEPLOYMENT_NAME,
                ["patientApiVersion"] = PATIENT_API_VERSION,
                ["services"] = services
            });
        }
    }
}
