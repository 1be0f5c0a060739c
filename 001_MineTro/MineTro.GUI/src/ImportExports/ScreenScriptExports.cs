using System.IO;
using System.Text;
using System.Windows.Forms;
using MineTro.Data;

namespace MineTro.GUI.ImportExports
{
    /// <summary>
    /// Writes a map's screenplay through the model's screenwriter export: RTF, plain text or a
    /// ScreenWriter FCF file, by the extension chosen.
    /// </summary>
    public class ScreenScriptExports
    {
        // The paragraph styles \s1 to \s9 that the model's RTF commands name.
        const string RtfHeader = @"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0\fmodern Courier New;}}" +
            @"{\stylesheet{\s1 Scene Heading;}{\s2 Action;}{\s3 Character;}{\s4 Parenthetical;}{\s5 Dialogue;}" +
            @"{\s6 Transition;}{\s7 Shot;}{\s8 Title;}{\s9 General;}}" + "\n";

        /// <summary>Asks for a file and writes the map's screenplay to it.</summary>
        public void Save(NMMap map)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "Rich Text (*.rtf)|*.rtf|Text (*.txt)|*.txt|ScreenWriter (*.fcf)|*.fcf";
                sfd.FileName = MineTro.Utils.IO.Path.RemoveInvalidFilenameCharacters(map.UserName);
                if (sfd.ShowDialog() == DialogResult.OK)
                    Save(map, sfd.FileName);
            }
        }

        /// <summary>
        /// Writes the screenplay of the map's branches, in map order, as the file's extension asks:
        /// .fcf as ScreenWriter paragraphs, .txt as plain text, anything else as RTF.
        /// </summary>
        public void Save(NMMap map, string file)
        {
            string ext = Path.GetExtension(file).ToLower();
            if (ext == ".fcf")
            {
                using (FileStream fs = File.Create(file))
                    map.Root.AddScreenWriterFcf(SCRIPT_EXPORT.None, fs);
                return;
            }
            StringBuilder sb = new StringBuilder();
            if (ext == ".txt")
            {
                map.Root.AddScreenWriterText(SCRIPT_EXPORT.None, sb);
                File.WriteAllText(file, sb.ToString());
                return;
            }
            sb.Append(RtfHeader);
            map.Root.AddScreenWriterText(SCRIPT_EXPORT.INCLUDE_RTF_COMMANDS, sb);
            sb.Append("}");
            File.WriteAllText(file, sb.ToString(), Encoding.GetEncoding(1252));
        }
    }
}
