using VelriRen.Data;

namespace ZaldaTia.Session
{
	/// <summary>
	/// Class to hold info about a service supplied by a deployment.
	/// </summary>
	public class Service
	{
		/// <summary>
		/// General Id - e.g. domain for UX service or operation for back-end.
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Human readable name of service. May be nested dot-separated str.
		/// May be nested dot-separated string for a graph.
		/// </summary>
		public string Name { get; set; }


		/// <summary>
		/// The code for the service (i.e. a session variant)
		/// </summary>
		public string Code { get; set; }


		/// <summary>
		/// Base URL of the service - optionally including API version.
		/// The latter is usually derived from the deployment.
		/// </summary>
		public string Url { get; set; }


		/// <summary>
		/// Base URL of the authentication service - optionally including API version.
		/// </summary>
		public string AuthUrl { get; set; }


		public Service()
		{
		}


		/// <summary>
		/// Null fields are written as they stand. Key names are lower camel case and must match
		/// whatever reads this handle back.
		/// </summary>
		public void ToDataHandle(IDataHandle data)
		{
			data.SetValue("id", Id);
			data.SetValue("name", Name);
			data.SetValue("code", Code);
			data.SetValue("url", Url);
			data.SetValue("authUrl", AuthUrl);
		}
	}
}
