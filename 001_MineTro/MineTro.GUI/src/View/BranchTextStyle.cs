using System;
using System.Collections;
using System.Collections.Generic;
using MineTro.Data;
using PowerGui.Text;

namespace MineTro.GUI
{
    /// <summary>
    /// The Font bar's changes to the whole text of branches, each one undo step (NMMapsDocUI's
    /// font commands when no branch text is being edited).
    /// </summary>
    public static class BranchTextStyle
    {
        /// <summary>
        /// Bold, italic or underline on the whole text of the branches: on, or off where the first
        /// branch's text starts with it.
        /// </summary>
        public static void Toggle(IList<NMMapBranch> branches, StyleFlag flag)
        {
            if (branches.Count == 0) return;
            TextStyle first = new TextStyle(branches[0].EnclosedTextArea.Text.Text.TextStyle.GetAttributes(0).ToHashtable());
            Hashtable toggled = new Hashtable();
            if (flag == StyleFlag.Bold) toggled[flag] = !first.Bold;
            else if (flag == StyleFlag.Italic) toggled[flag] = !first.Italic;
            else toggled[flag] = (byte)(first.Underline == 0 ? 1 : 0);
            Change(branches, style => style.Add(toggled));
        }

        /// <summary>Each run of the branches' text one point bigger or smaller, 1 point at the least.</summary>
        public static void StepFontSize(IList<NMMapBranch> branches, int step)
        {
            Change(branches, style => style.Add(new TextStyle { EmSize = Math.Max(1, new TextStyle(style).ActualEmSize + step) }.ToHashtable(StyleFlag.EmSize)));
        }

        /// <summary>Changes the style of the whole text of the branches, in one undo step.</summary>
        public static void Change(IList<NMMapBranch> branches, Converter<ReadonlyHashtable, ReadonlyHashtable> change)
        {
            if (branches.Count == 0) return;
            using (MineTro.Utils.UndoManager.BeginGroup(branches[0]))
                foreach (NMMapBranch branch in branches)
                {
                    PowerGui.Text.Document text = branch.EnclosedTextArea.Text.Text;
                    text.ChangeTextStyle(0, text.Length, change);
                }
        }
    }
}
