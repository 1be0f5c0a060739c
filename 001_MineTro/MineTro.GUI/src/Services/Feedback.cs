/*
 * Shows a modal WinForms dialog where the user types feedback and an optional e-mail address. On
 * Send, the text, the trimmed address and the assembly version are posted as form fields to
 * ServiceSettings.FeedbackUrl through ServerRequest.Post. A trimmed answer of "OK", in any case,
 * closes the dialog with DialogResult.OK. Any other answer, including the message of a
 * WebException, appears in a warning box and the dialog stays open.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using MineTro.Utils;
using MineTro.Utils.Logging;

namespace MineTro.GUI
{
    /// <summary>
    /// Feedback typed by the user, posted to the feedback server (ServiceSettings.FeedbackUrl).
    /// </summary>
    public static class Feedback
    {
        /// <summary>
        /// Blocks until the dialog closes; the using block disposes the form and its controls
        /// afterwards.
        /// </summary>
        public static void ShowFeedbackWindow()
        {
            using (FeedbackForm form = new FeedbackForm())
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Returns the server's answer: "OK" when the feedback was taken, otherwise a message.
        /// </summary>
        public static string Send(string message, string eMail)
        {
            NameValueCollection form = new NameValueCollection();
            form["message"] = message;
            // A null address is sent as an empty field rather than left out of the form.
            form["email"] = eMail ?? "";
            form["version"] = Convert.ToString(AppInfo.AssemblyVersion);
            // The answer is trimmed so that a trailing newline or spaces from the server do not
            // stop it matching "OK". Only send_Click catches WebException, so other callers get it
            // unhandled.
            return ServerRequest.Post(ServiceSettings.Shared.FeedbackUrl, form).Trim();
        }

        class FeedbackForm : Form
        {
            readonly TextBox _message = new TextBox();
            readonly TextBox _eMail = new TextBox();

            public FeedbackForm()
            {
                Text = "Send Feedback";
                ClientSize = new Size(420, 300);
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = MaximizeBox = false;

                Label messageLabel = new Label { Text = "Your feedback:", Location = new Point(8, 8), AutoSize = true };
                _message.Multiline = true;
                _message.ScrollBars = ScrollBars.Vertical;
                // Anchored on all four sides, the message box grows with the form, while the
                // e-mail row and the buttons stay pinned to the bottom edge.
                _message.SetBounds(8, 28, 404, 190);
                _message.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                Label eMailLabel = new Label { Text = "Your e-mail address (optional):", Location = new Point(8, 226), AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
                _eMail.SetBounds(8, 244, 404, 20);
                _eMail.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                Button send = new Button { Text = "Send", Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
                send.SetBounds(256, 270, 75, 23);
                send.Click += new EventHandler(send_Click);
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
                cancel.SetBounds(337, 270, 75, 23);
                // Escape and the Cancel button close the modal form with DialogResult.Cancel, with
                // no handler needed.
                CancelButton = cancel;
                Controls.AddRange(new Control[] { messageLabel, _message, eMailLabel, _eMail, send, cancel });
            }

            void send_Click(object sender, EventArgs e)
            {
                // A blank or whitespace-only message does nothing and shows no notice.
                if (_message.Text.Trim().Length == 0)
                    return;
                string answer;
                try
                {
                    answer = Send(_message.Text, _eMail.Text.Trim());
                }
                catch (WebException ex)
                {
                    Logger.Shared.Log(LogSeverity.Warning, "could not send feedback", ex);
                    // The exception's text stands in as the server's answer, so it reaches the
                    // warning box below.
                    answer = ex.Message;
                }
                if ("OK".Equals(answer, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Setting DialogResult on a modal form closes it.
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    // The form stays open, so the user can retry or cancel.
                    MessageBox.Show(this, answer, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
    }
}
