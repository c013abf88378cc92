using Newtonsoft.Json;
using VelriRen.Data;
using VelriRen.Session;

namespace ZaldaTia.Session
{
    /// <summary>
    /// This class contains property values valid in a session
    /// </summary>
    public class DralavanSessionData : VelriRen.Session.ISessionData
    {
        /// <summary>
        /// Properties in selected deployment
        /// </summary>
        /// <value>Selected deployment</value>
        public Deployment Deployment { get; private set; }

        /// <summary>
        /// Properties in selected service
        /// </summary>
        /// <value>Selected service or null</value>
        public Service Service { get; private set; }

        /// <summary>
        /// Name of selected service or null
        /// </summary>
        /// <value>Name of selected service or null</value>
        public string ServiceName
        {
            get { return Service?.Name; }
        }

        /// <summary>
        /// Url of selected auth server or null
        /// </summary>
        /// <value>Url of selected auth server or null</value>
        public virtual string AuthUrl
        {
            get
            {
                // This is null when no service is selected.
                return Service?.AuthUrl;
            }
        }

        /// <summary>
        /// Url used for API calls for a deployment
        /// </summary>
        /// <value>Url used for API calls for a deployment or null</value>
        public virtual string ApiUrl
        {
            get { return Deployment?.Url; }
        }

        /// <summary>
        /// Url used for web calls for a service provider
        /// </summary>
        /// <value>Url used for web calls for a service provider or null</value>
        public virtual string WebUrl
        {
            get { return Service?.Url; }
        }

        /// <summary>
        /// User identifier of current user
        /// </summary>
        /// <value>UserId</value>
        public string UserId { get; set; }

        /// <summary>
        /// User name of current user
        /// </summary>
        /// <value>Username</value>
        public string Username { get; set; }

        /// <summary>
        /// Full name of current user
        /// </summary>
        /// <value>User full name</value>
        public string UserFullname { get; set; }

        /// <summary>
        /// Constructor for DralavanSessionData
        /// </summary>
        public DralavanSessionData()
        {
        }

        /// <summary>
        /// Check if working offline
        /// </summary>
        public bool IsOffline()
        {
            // Offline mode is marked only by a deployment whose Url is the literal "offline". With
            // no deployment selected this returns false.
            return (Deployment?.Url == "offline");
        }

        /// <summary>
        /// Set current deployment
        /// </summary>
        /// <param name="depl">Deployment</param>
        public void SetDeployment(Deployment depl)
        {
            Deployment = depl;
        }

        /// <summary>
        /// Set current service
        /// </summary>
        /// <param name="ser">Service</param>
        public void SetService(Service ser)
        {
            Service = ser;
        }

        /// <summary>
        /// Set user data from authentication response
        /// </summary>
        /// <param name="auth">Authorization response</param>
        public void SetAuth(SessionAuth auth)
        {
            // auth must not be null, or this throws before any field is set.
            UserId = auth.UserId;
            Username = auth.Username;
            UserFullname = auth.UserFullname;
        }

        /// <summary>
        /// Reset login status
        /// </summary>
        public virtual void LoggedOut()
        {
            // Only user fields are cleared. The selected deployment and service survive logout.
            UserId = null;
            Username = null;
            UserFullname = null;
        }

        /// <summary>
        /// Get data for restoring session. Always returns null.
        /// </summary>
        public IDataHandle GetSessionProperties()
        {
            return null;
        }

        /// <summary>
        /// Store relevant data from session
        /// </summary>
        public virtual void ToDataHandle(IDataHandle data)
        {
            // Only Username, the deployment Url and the service Id and Name are stored. UserId and
            // UserFullname are not, so they stay null after a restore until SetAuth runs again.
            if (Username != null)
                data.SetValue("username", Username);
            if (Deployment != null)
                data.SetValue("deplUrl", Deployment.Url);
            if (Service != null)
            {
                data.SetValue("serviceId", Service.Id);
                data.SetValue("serviceName", Service.Name);
            }
        }

        /// <summary>
        /// Restore session settings from device
        /// </summary>
        /// <param name="data">Stored device object</param>
        public virtual void FromDataHandle(IDataHandle data)
        {
            // Absent keys leave the current values untouched rather than clearing them.
            if (data.HasValue("username"))
            {
                Username = data.GetString("username");
            }
            if (data.HasValue("deplUrl"))
            {
                // The restored Deployment carries only Url, which is enough for ApiUrl and
                // IsOffline.
                Deployment = new Deployment
                {
                    Url = data.GetString("deplUrl")
                };
            }
            // Only the presence of serviceId is checked. A missing serviceName falls back to the
            // second argument rather than skipping the service.
            if (data.HasValue("serviceId"))
            {
                // The restored Service carries only Id and Name, so AuthUrl and WebUrl return null
                // until SetService supplies a full one.
                Service = new Service {
                    Id = data.GetString("serviceId", ""),
                    Name = data.GetString("serviceName", "")
                };
            }
        }
    }
}
