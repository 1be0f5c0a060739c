/*
 * Writes a map branch and its whole subtree into a rich text document for export, then defines the
 * click handlers and the per-branch width data the branch uses. AppendTextDocument appends this
 * branch's outline number, text and notes, indents that block by depth, then appends script and
 * attached text areas under a second indent and recurses into the children. The export options
 * decide which pieces are written. ClickCallbacks bundles four delegates that must all be
 * supplied.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Data.Graphics;

namespace MineTro.Data
{
    public partial class NMMapBranch : NMBase, ICommonDataObject, MineTro.Utils.IUndoSource, IXmlSerializable
	{
		public void AppendTextDocument(TextExportOption o, PowerGui.Text.Document doc, int level)
		{
			// Returning here also skips every descendant, because the recursion is at the end of
			// the method.
			if (!o.IncludeHiddenBranches && IsHidden)
				return;

			// Only styled output below the root gets a separating newline; plain text relies on
			// the indent added below instead.
			if (level > 0 && !o.PlainText)
				doc.Append("\n");

			// Marks where this branch's text starts, so the line styles cover only what this call
			// appends.
			int oldLength = doc.Length;

			if (o.PlainText)
				for (int i = 0; i < level; i++)
					o.Indent(doc);
			// Only the first enclosed text area is used; the loop stops at it even when its text
			// is empty.
			if (Map.DisplayingOutlineNumbers)
				foreach (NMEnclosedGraphic graph in EnclosedGraphics)
				{
					MineTro.Data.Graphics.NMTextArea ta = graph.Graphic as MineTro.Data.Graphics.NMTextArea;
					if (ta != null)
					{
						if (ta.Text.Length > 0)
						{
							doc.Append(ta.Text.Text);
							doc.Append(" \t");
						}
						break;
					}
				}
			if (o.IncludeBranchText && EnclosedTextArea.Text.Length > 0)
				doc.Append(EnclosedTextArea.Text.Text);

			if (o.IncludeAttachedText)
				foreach (NMAttachedText attText in BranchNotes)
					if (attText.Text.Length != 0)
					{
						doc.Append("\n");
						doc.Append(attText.Text.Text);
					}
			
			if (oldLength < doc.Length)
			{
				PowerGui.Text.LineStyle ls = new PowerGui.Text.LineStyle();
				// At level 2 the first line is indented 40 and the lines after it 60.
				ls.FirstLineIndent = level * 20;
				ls.LineIndent = 20 + level * 20;
				doc.ApplyLineStyles(oldLength, doc.Length - oldLength, ls.ToHashtable(PowerGui.Text.LineStyleFlag.FirstLineIndent | PowerGui.Text.LineStyleFlag.LineIndent));
                // The +1 leaves out the newline that opens the next block, so the second style
                // range starts at its text.
                oldLength = doc.Length+1;
			}

			if (o.IncludeSWScript && ScreenwriterText.Length > 0)
			{
				doc.Append("\n");
				doc.Append(ScreenwriterText.Text);
			}

			if (o.IncludeAttachedText)
				foreach (NMGraphic graph in AttachedGraphics)
				{
					MineTro.Data.Graphics.NMTextArea ta = graph as MineTro.Data.Graphics.NMTextArea;
					if (ta != null)
					{
						doc.Append("\n");
						doc.Append(ta.Text.Text);
					}
				}

			if (oldLength < doc.Length)
			{
				PowerGui.Text.LineStyle ls = new PowerGui.Text.LineStyle();
				// At level 2 the first line is indented 60 and the lines after it 70.
				ls.FirstLineIndent = level * 30;
				ls.LineIndent = 30 + level * 20;
				doc.ApplyLineStyles(oldLength, doc.Length - oldLength, ls.ToHashtable(PowerGui.Text.LineStyleFlag.FirstLineIndent | PowerGui.Text.LineStyleFlag.LineIndent));
            }

			// Children follow their parent depth-first, each one level deeper.
			foreach (NMMapBranch subBranch in Children)
				subBranch.AppendTextDocument(o, doc, level + 1);
		}

		//=-=-=-=-=-=-=
		#region Extra
		//=-=-=-=-=-=-=

		public class ClickCallbacks
		{
			public delegate void BranchAction(NMMapBranch target);
			public delegate void BranchHyperlinkAction(NMMapBranch branch, NMHyperlink value);
			public delegate void HyperlinkAction(NMHyperlink value);
			private BranchAction _textIndicatorClicked;
			private BranchHyperlinkAction _editHyperlink;
			private HyperlinkAction _followHyperlink;
			private BranchAction _screenwriterIndicatorClicked;

			public ClickCallbacks(BranchAction textIndicatorClicked, BranchHyperlinkAction editHyperlink, HyperlinkAction followHyperlink, BranchAction screenWriterIndicatorClicked)
			{
				// Any missing callback throws, so the getters below never return null.
				if (textIndicatorClicked == null || editHyperlink == null || followHyperlink == null || screenWriterIndicatorClicked == null)
					throw new ArgumentNullException("ClickCallbacks have to be set");
				_textIndicatorClicked = textIndicatorClicked;
				_editHyperlink = editHyperlink;
				_followHyperlink = followHyperlink;
				_screenwriterIndicatorClicked = screenWriterIndicatorClicked;
			}

			public BranchAction TextIndicatorClicked {
				get { return _textIndicatorClicked; }
			}
			public BranchHyperlinkAction EditHyperlink {
				get { return _editHyperlink; }
			}
			public HyperlinkAction FollowHyperlink {
				get { return _followHyperlink; }
			}
			public BranchAction ScreenwriterIndicatorClicked {
				get { return _screenwriterIndicatorClicked; }
			}

		}

		//=-=-=-=-=-=-=

		private class BranchExtraInfo
		{
			public float? EnclosedGraphicsWidth;
			public float? SuffixImagesWidth;
		}

		//=-=-=-=-=-=-=
		#endregion
		//=-=-=-=-=-=-=

	}

}
