using System.Windows.Forms;
using MineTro.Utils;

namespace MineTro.GUI.Tutor
{
    /// <summary>
    /// The first-run question whether to show the tutorials at start. It is asked once; the answer
    /// is kept in ServiceSettings and given again on later starts.
    /// </summary>
    public static class TutorialMessageBox
    {
        public static bool QueryUserShowTutorials()
        {
            ServiceSettings settings = ServiceSettings.Shared;
            if (settings.ShowTutorialsAnswer.Length == 0)
            {
                DialogResult answer = MessageBox.Show("Show the tutorials at every start? They can also be opened with the Tutorials button.",
                    AppInfo.AssemblyTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                settings.ShowTutorialsAnswer = answer.ToString();
                settings.Save();
            }
            return settings.ShowTutorialsAnswer == DialogResult.Yes.ToString();
        }
    }
}
