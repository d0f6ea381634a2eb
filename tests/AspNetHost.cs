using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Priveren.Web.Common.Tests
{
	/// <summary>
	/// Runs Utility inside an in-process ASP.NET application domain, with a request of its own.
	/// </summary>
	public class AspNetHost : MarshalByRefObject
	{
		/// <summary>
		/// Creates the host in the test's output folder, whose aspnet/bin/ gets the test's
		/// assemblies.
		/// </summary>
		public static AspNetHost Create()
		{
			string sOutput = Path.GetDirectoryName(new Uri(typeof(AspNetHost).Assembly.CodeBase).LocalPath);
			string sRoot = Path.Combine(sOutput, "aspnet");
			Directory.CreateDirectory(Path.Combine(sRoot, "bin"));
			foreach (string sFile in Directory.GetFiles(sOutput, "*.dll"))
				File.Copy(sFile, Path.Combine(sRoot, "bin", Path.GetFileName(sFile)), true);
			return (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", sRoot);
		}

		/// <summary>
		/// Calls SetCookieValue in a request and gives the response cookie's name, value and
		/// expiry year.
		/// </summary>
		public string SetCookie(string sUserName, string sKey, string sValue)
		{
			HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
			Utility.SetCookieValue(sUserName, sKey, sValue);
			HttpCookie c = HttpContext.Current.Response.Cookies[0];
			return c.Name + "=" + c.Value + ";" + c.Expires.Year;
		}

		/// <summary>
		/// Calls WriteToLog in a request and gives what reached the server log.
		/// </summary>
		public string WriteLog(string sValue)
		{
			HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
			TextWriter pOldOut = Console.Out;
			StringWriter pLog = new StringWriter();
			Console.SetOut(pLog);
			try
			{
				Utility.WriteToLog(sValue);
			}
			finally
			{
				Console.SetOut(pOldOut);
			}
			return pLog.ToString();
		}
	}
}
