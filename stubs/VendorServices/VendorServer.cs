// Stand-in for the vendor's servers that MineTro talks to: licence registration, the update check,
// feedback and the tutorials. One HttpListener on 127.0.0.1 serves all four:
//   POST /register     always refuses: no licence key is ever registered here;
//   GET  /update       the newest version, read from the version file it is given;
//   POST /feedback     stores the posted form as a text file in the feedback folder, answers "OK";
//   GET  /Tutorials/Product4/Windows/…  serves the files of the tutorial folder (the shipped one:
//                      tutorials/, one subfolder an edition).
// Start: mono VendorServices.exe [port] [version file] [feedback folder] [tutorial folder];
// MineTro's ServiceSettings then point at http://127.0.0.1:<port>/register, /update, /feedback and
// /Tutorials/Product4/Windows.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace VendorServices
{
	public sealed class VendorServer : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();
		readonly string _versionFile, _feedbackFolder, _tutorialFolder;
		const string TutorialsPath = "/Tutorials/Product4/Windows/";

		/// <summary>Listens on 127.0.0.1:port; port 0 takes a free port.</summary>
		public VendorServer(int port, string versionFile, string feedbackFolder, string tutorialFolder)
		{
			_versionFile = versionFile;
			_feedbackFolder = feedbackFolder;
			_tutorialFolder = Path.GetFullPath(tutorialFolder);
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			BaseUrl = "http://127.0.0.1:" + port + "/";
			_listener.Prefixes.Add(BaseUrl);
			_listener.Start();
			new Thread(Serve) { IsBackground = true, Name = "VendorServer" }.Start();
		}

		/// <summary>"http://127.0.0.1:port/"</summary>
		public string BaseUrl { get; private set; }

		void Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try { context = _listener.GetContext(); }
				catch (Exception) { return; } // stopped
				try { Answer(context); }
				catch (Exception ex) { Reply(context.Response, 500, ex.Message); }
			}
		}

		void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			bool post = context.Request.HttpMethod == "POST";
			if (path == "/register" && post)
			{
				NameValueCollection form = ReadForm(context.Request);
				Reply(context.Response, 200, string.Format(
					"The licence key {0} was not registered: this stand-in for the licence server registers no keys.", form["key"]));
			}
			else if (path == "/update")
				Reply(context.Response, 200, File.ReadAllText(_versionFile));
			else if (path == "/feedback" && post)
			{
				NameValueCollection form = ReadForm(context.Request);
				Directory.CreateDirectory(_feedbackFolder);
				StringBuilder sb = new StringBuilder();
				foreach (string key in form.AllKeys)
					sb.AppendFormat("{0}: {1}\n", key, form[key]);
				string name = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt";
				File.WriteAllText(Path.Combine(_feedbackFolder, name), sb.ToString());
				Reply(context.Response, 200, "OK");
			}
			else if (path.StartsWith(TutorialsPath))
			{
				string file = Path.GetFullPath(Path.Combine(_tutorialFolder, Uri.UnescapeDataString(path.Substring(TutorialsPath.Length))));
				if (file.StartsWith(_tutorialFolder + Path.DirectorySeparatorChar) && File.Exists(file))
					Reply(context.Response, 200, File.ReadAllText(file), file.EndsWith(".html") ? "text/html" : "text/xml");
				else
					Reply(context.Response, 404, "not found");
			}
			else
				Reply(context.Response, 404, "not found");
		}

		static NameValueCollection ReadForm(HttpListenerRequest request)
		{
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
				return HttpUtility.ParseQueryString(reader.ReadToEnd(), Encoding.UTF8);
		}

		static void Reply(HttpListenerResponse response, int status, string text, string type = "text/plain")
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			response.StatusCode = status;
			response.ContentType = type + "; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		public void Dispose()
		{
			_listener.Close();
		}

		static void Main(string[] args)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			int port = args.Length > 0 ? int.Parse(args[0]) : 8731;
			using (VendorServer server = new VendorServer(port, args.Length > 1 ? args[1] : "version.txt",
				args.Length > 2 ? args[2] : Path.Combine(dir, "feedback"),
				args.Length > 3 ? args[3] : Path.Combine(dir, "tutorials")))
			{
				Console.WriteLine("Vendor services stand-in on {0} (register, update, feedback, Tutorials/Product4/Windows/); Ctrl+C stops it.", server.BaseUrl);
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}
