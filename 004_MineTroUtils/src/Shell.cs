#region Using Directives

using System.Windows.Forms;
using System;
using System.Diagnostics;
using System.Text;
using System.Web;

#endregion

namespace MineTro.Utils {
	/// <summary>
	/// Groups different functions executing in the command shell environment.
	/// </summary>
	public static class Shell {
		/// <summary>
		/// Executes the specified url in the registered browser of the system.
		/// </summary>
		/// <param name="url">Runnable url.</param>
		public static void OpenWebBrowser(string url) {
			// Any failure to start the shell is shown to the user and swallowed, so this method
			// never throws to its caller.
			try {
				ExecuteShell(url);
			} catch(Exception e) {
				MessageBox.Show(string.Format(MsgStr.CantOpenFILE_BECAUSE, url, e.Message));
			}
		}
		/// <summary>
		/// Executes the specified command in the command shell environment.
		/// </summary>
		/// <param name="command">Runnable command.</param>
		public static void ExecuteShell(string command) {
			ExecuteShell(command, false);
		}
		/// <summary>
		/// Executes the specified command on the background and depending on the
		/// specified value suspends or not the current thread until the execution
		/// completes.
		/// </summary>
		/// <param name="command">Runnable command.</param>
		/// <param name="waitForCompletion">With <see langword="true"/>, suspends
		/// the calling thread until the specified command completes; with <see 
		/// langword="false"/>, it doesn't.</param>
		public static void ExecuteShell(string command, bool waitForCompletion) {
			// UseShellExecute makes the shell pick the registered handler for a URL or mailto
			// text, so no executable path is needed. No process comes back when a running one
			// takes the command, and then there is nothing to wait for.
			Process process = Process.Start(new ProcessStartInfo(command) {
				UseShellExecute = true
			});
			if(waitForCompletion && process != null)
				process.WaitForExit();
		}

		/// <summary>
		/// Creates a new e-mail message using the registered e-mail application.
		/// </summary>
		/// <param name="target">Target email. If <see langword="null"/> or empty,
		/// no target will be set.</param>
		/// <param name="subject">Mail subject. If <see langword="null"/> or empty,
		/// no subject will be set.</param>
		/// <param name="body">Mail body. If <see langword="null"/> or empty,
		/// no body will be set.</param>
		public static void CreateNewEMailMessage(string target, string subject, string body) {
			string mail = CreateMailtoText(target, subject, body);
			ExecuteShell(mail);
		}

		/// <summary>
		/// Creates a new mailto representation.
		/// </summary>
		/// <param name="target">Target email. If <see langword="null"/> or empty,
		/// no target will be set.</param>
		/// <param name="subject">Mail subject. If <see langword="null"/> or empty,
		/// no subject will be set.</param>
		/// <param name="body">Mail body. If <see langword="null"/> or empty,
		/// no body will be set.</param>
		public static string CreateMailtoText(string target, string subject, string body) {
			// The subject is written first with '?' and the body follows with '&', the same order
			// TryParseMailtoText expects.
			StringBuilder text = new StringBuilder();
			text.Append("mailto:");
			if(!string.IsNullOrEmpty(target))
				text.Append(target);
			if(!string.IsNullOrEmpty(subject))
				text.AppendFormat("?subject={0}", MailEncode(subject));
			if(!string.IsNullOrEmpty(body))
				text.AppendFormat("{0}body={1}", string.IsNullOrEmpty(subject) ? "?" : "&", MailEncode(body));

			return text.ToString();
		}

		/// <summary>
		/// Tries to parse the specified mailto text into its respective target, subject
		/// and body.
		/// </summary>
		/// <param name="mailto">The mailto text.</param>
		/// <param name="target">Target email. <see langword="null"/> if it's not
		/// specified.</param>
		/// <param name="subject">Mail subject. <see langword="null"/> if it's not
		/// specified.</param>
		/// <param name="body">Mail body. <see langword="null"/> if it's not
		/// specified.</param>
		public static bool TryParseMailtoText(string mailto, out string target, out string subject, out string body) {
			string t = null;
			body = null;
			// All out values start as null, so every return path leaves them assigned.
			target = subject = t;

			// para que exista una direccion de correo y sea valida "mailto" debe estar al comienzo de
			// la cadena, seguida de la direccion y opcionalmente de "?subject=" con el asunto.
			//
			// el cuerpo es opcional y sigue al asunto con "&body=".

			mailto = HttpUtility.UrlDecode(mailto);

			// The prefix match ignores case. Decoding happens before splitting, so an encoded
			// "&body=" inside the subject is treated as the separator.
			if(mailto.StartsWith("mailto:", StringComparison.InvariantCultureIgnoreCase)) {
				mailto = mailto.Substring("mailto:".Length);

				// Without "?subject=" the whole remainder becomes the target, so a body is only
				// found when a subject marker precedes it.
				int i = mailto.IndexOf("?subject=", StringComparison.InvariantCultureIgnoreCase);
				if(i != -1) {
					target = mailto.Substring(0, i);

					mailto = mailto.Substring(i + "?subject=".Length);
					// An empty text after the marker leaves subject and body null.
					if(mailto.Length > 0) {
						int j = mailto.IndexOf("&body=", StringComparison.InvariantCultureIgnoreCase);
						if(j != -1) {
							subject = mailto.Substring(0, j);
							body = mailto.Substring(j + "&body=".Length);
						} else
							subject = mailto;

					}
				} else
					target = mailto;

				// True only means the prefix matched; the target may still be empty.
				return true;
			}

			return false;
		}

		private static string MailEncode(string message) {
			string plusPlaceHolder = "YOUSHOULDNEVERSEETHISTEXT";

			// replace '+' to another word because these chars are special in
			// mailto. Must be replaced later to excape '+' chars.
			message = message.Replace("+", plusPlaceHolder);

			// dentro del mailto, el texto debe estar encodeado como URL (los espacios
			// son un 'no' por ejemplo). El signo '+' es convertido a espacio, por eso
			// se borrra y luego se restituye.
			message = HttpUtility.UrlEncode(message);

			// Example: "a+b c" becomes "a" + placeholder + "b+c" after encoding, then "a+b%20c".
			// Spaces end as %20 and a literal '+' survives unescaped.
			return message.Replace("+", "%20").Replace(plusPlaceHolder, "+");
		}
	}
}
