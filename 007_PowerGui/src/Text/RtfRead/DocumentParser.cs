/*
 * Converts a parsed RTF tree into styled text appended to a Document. Translate(Document, RtfTree)
 * must run first: it loads the font and color tables, with fallbacks, and the base style, then
 * walks the tree recursively. Each group pushes a copy of the current RtfStyle and pops it
 * afterwards, so formatting keywords last until the group ends. The skip count and code page are
 * shared across groups.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PowerGui.Text.RtfRead
{
	/// <summary>
	/// Generates a document from an rtf tree.
	/// </summary>
	public class DocumentParser
	{
		string[] fontNames;
		Color[] colorTable;
		RtfStyle currentStyle;
		Document result;
		int skip;
		// \ansi text is in Windows-1252 unless \ansicpg names another code page.
		System.Text.Encoding codePage;
		
		public void Translate(Document toAppend, RtfTree rtf)
		{
			result = toAppend;
			codePage = System.Text.Encoding.GetEncoding(1252);
			
			fontNames = rtf.GetFontTable();
			colorTable = rtf.GetColorTable();
			
			if (fontNames == null || fontNames.Length == 0) {
				fontNames = new string[1];
				// Without a font table, the font of the target document's first text style is
				// used, else the generic sans-serif name.
				if (toAppend.TextStyle.Count > 0)
					fontNames[0] = new TextStyle(toAppend.TextStyle[0].Attributes).FontFamily;
				if (fontNames[0] == null)
					fontNames[0] = FontFamily.GenericSansSerif.Name;
			}
			if (colorTable == null || colorTable.Length == 0) {
				colorTable = new Color[1];
				colorTable[0] = Color.Black;
			}
			
			// The base style sits beneath a working copy, so Reset always has an unchanged base to
			// return to.
			// Sizes are in half-points: 24 is RTF's default size of 12 points.
			currentStyle = new RtfStyle(new RtfStyle(fontNames[0], 24, colorTable[0]));
			
			Translate(rtf.RootNode, 0, true);
		}
		
		void Translate(RtfTreeNode parent, int indexText, bool isText)
		{
			if (parent.ChildNodes.Count == 0) {
				return;
			}
			
			RtfTreeNode node1 = parent.FirstChild;
			string n1Key = node1.NodeKey;
			
			// some destinationgroups should not be processed here,
			// but we need to create the recursive structure anyway
			switch (n1Key) {
			// A \* group is an ignorable destination: its text and that of nested groups is
			// dropped, though keywords still run.
			case "*":
				if (node1.NodeType == RtfNodeType.Control)
					isText = false;
				break;
			case "nonshppict":
			case "fonttbl":
			case "colortbl":
			case "stylesheet":
			case "info":
			case "userprops":
				// These destinations return before any child is visited, nested groups included.
				if (node1.NodeType == RtfNodeType.Keyword)
					return;
				break;
			}
			
			for (int i = indexText; i < parent.ChildNodes.Count; i++) {
				RtfTreeNode node = parent.ChildNodes[i];
				switch (node.NodeType) {
				case RtfNodeType.Root:
					break;
				case RtfNodeType.None:
					break;
				case RtfNodeType.Keyword:
					isText = TranslateKeyword(node, i, isText);
					break;
				case RtfNodeType.Control:
					isText = TranslateControl(node, isText);
					break;
				case RtfNodeType.Text:
					
					if (isText == false)
						break;
					
					string str = node.NodeKey;
					// Fallback characters are taken from the start of the run, e.g. skip 1 turns
					// "?abc" into "abc"; a shorter run is dropped whole and the remainder carries
					// to the next.
					if (skip > 0)
					{
						if (skip > node.NodeKey.Length)
						{
							skip -= node.NodeKey.Length;
							break;
						}
						
						str = str.Substring(skip);
						skip = 0;
					}
					currentStyle.Append(result, str);
					break;
				case RtfNodeType.Group:
					// isText is passed by value, so a \pict or \* inside the group doesn't silence
					// text after it.
					currentStyle = new RtfStyle(currentStyle);
					Translate(node, 0, isText);
					
					// reset formatting to previous
					currentStyle = currentStyle.previous;
					
					break;
				}
			}
		}
		
		bool TranslateControl(RtfTreeNode node, bool isText)
		{
			switch (node.NodeKey) {
			// Parameter holds the hex byte value, which is read in the document's code page.
			case "'": // Charset (Hex)
				if (isText) {
					if (skip > 0) {
						skip--;
					} else {
						currentStyle.Append(result, codePage.GetString(new byte[] { (byte)node.Parameter }));
					}
				}
				break;
			case "\\":
			case "{":
			case "}":
				// Escaping a special character
				if (isText) {
					currentStyle.Append(result, node.NodeKey);
				}
				break;
			}
			return isText;
		}
		
		// WARNING Changes in RtfStyle below must also put on result!
		bool TranslateKeyword(RtfTreeNode node, int index, bool isText)
		{
			switch (node.NodeKey) {
			case "plain":
				currentStyle.Reset();
				break;
			case "par":
				if (isText) {
					currentStyle.Append(result, "\n");
				}
				break;
			case "tab":
				if (isText) {
					currentStyle.Append(result, "\t");
				}
				break;
			case "rquote":
				if (isText) {
					currentStyle.Append(result, "'");
				}
				break;
			case "ansicpg":
				codePage = System.Text.Encoding.GetEncoding(node.Parameter);
				break;
			case "uc":
				if (node.HasParameter)
					currentStyle.unicodeANSICount = node.Parameter;
				else
					currentStyle.unicodeANSICount = 1;
				break;
			case "u": // UTF-char
				// The parameter is cast to char, so negative values wrap, e.g. -4064 becomes
				// 61472; the next unicodeANSICount characters are then skipped.
				currentStyle.Append(result, new string((char)node.Parameter, 1));
				skip = currentStyle.unicodeANSICount;
				break;
			case "f":
				if (node.Parameter >= 0 && node.Parameter < fontNames.Length) {
					currentStyle.family = fontNames[node.Parameter];
				}
				break;
			case "cf": // Foreground color
				if (node.Parameter >= 0 && node.Parameter < colorTable.Length) {
					currentStyle.color = colorTable[node.Parameter];
				}
				break;
			case "fs":
				// The raw half-point value is kept; Append halves it, so \fs24 gives 12.
				currentStyle.pointSize = node.Parameter;
				break;
			case "b":
				// A bare \b turns bold on, as does \b1 or a higher value; \b0 turns it off.
				currentStyle.isBold = (!node.HasParameter || node.Parameter > 0);
				break;
			case "i":
				currentStyle.isItalic = (!node.HasParameter || node.Parameter > 0);
				break;
			case "ul":
				currentStyle.underline = (byte)((node.HasParameter && node.Parameter == 0) ? 0 : 1);
				break;
			case "uldb":
				currentStyle.underline = 2;
				break;
			case "ulnone":
				currentStyle.underline = 0;
				break;
			case "ulc":
				if (node.Parameter >= 0 && node.Parameter < colorTable.Length) {
					currentStyle.underlineColor = colorTable[node.Parameter];
				} else {
					// Transparent marks no explicit underline color, so Append leaves it unset.
					currentStyle.underlineColor = Color.Transparent;
				}
				break;
			case "strike":
				currentStyle.strikeout = (byte)((node.HasParameter && node.Parameter == 0) ? 0 : 1);
				break;
			case "striked":
				// Only \striked1 sets 2; a bare \striked or any other value clears strikeout.
				currentStyle.strikeout = (byte)((node.HasParameter && node.Parameter == 1) ? 2 : 0);
				break;
			// Stays set until \plain or the end of the enclosing group.
			case "sub":
				currentStyle.isSubscript = true;
				break;
			case "super":
				currentStyle.isSuperscript = true;
				break;
			case "expnd":
				// The parameter is scaled by 96/288 (\expndtw below uses 96/1440), e.g. 12 gives
				// 4; missing or out-of-range values give 0.
				if (node.HasParameter && node.Parameter<765)
					currentStyle.kerning = (sbyte)Math.Round(node.Parameter*96f/288);
				else
					currentStyle.kerning = 0;
				
				break;
			case "expndtw":
				if (node.HasParameter && node.Parameter<3825)
					currentStyle.kerning = (sbyte)Math.Round(node.Parameter * 96f/1440);
				else
					currentStyle.kerning = 0;
				break;
			case "pict":
			case "nonshppict":
				isText = false;
				break;
			case "shppict":
				isText = false;
				// The picture data itself comes from the next sibling group.
				AddPic(node, index);
				break;
			case "qc":
				currentStyle.LineAlignment = TextAlignment.Center;
				break;
			case "qr":
				currentStyle.LineAlignment = TextAlignment.Right;
				break;
			case "ql":
				currentStyle.LineAlignment = TextAlignment.Left;
				break;
			}
			return isText;
		}
		
		void AddPic(RtfTreeNode node, int index)
		{
			// Needs the node after the \shppict keyword to be a group starting with \pict;
			// otherwise nothing is added. Its first text child holds hex digits, two per byte,
			// which become an image appended as its own Document.
			RtfTreeNode parentGroup = node.ParentNode;
			if (parentGroup.ChildNodes.Count <= index + 1)
				return;
			RtfTreeNode imgPropGroup = parentGroup.ChildNodes[index+1];
			if (imgPropGroup.NodeType != RtfNodeType.Group)
				return;
			if (imgPropGroup.FirstChild.NodeKey != "pict")
				return;
			
			RtfTreeNode dataNode = imgPropGroup.SelectSingleChildNodeByType(RtfNodeType.Text);
			string hexValues = dataNode.NodeKey;
			byte[] rawImgData = new byte[hexValues.Length / 2];
			for (int i=0; i<hexValues.Length; i+=2)
				rawImgData[i>>1] = ToHex(hexValues[i], hexValues[i+1]);
			
			ImageGraphic g = new ImageGraphic(rawImgData);
			g.Filename = "noname.png";
			result.Append(new Document(g));
		}
		
		byte ToHex(char hi, char lo)
		{
			byte hival = ToHex(hi);
			byte loval = ToHex(lo);
			// Combines two hex digits, high first, e.g. 'A' and '3' give 0xA3 = 163.
			return (byte)((hival << 4) | loval);
		}
		
		byte ToHex(char c)
		{
			if ('0' <= c && c <= '9')
				return (byte)(c - '0');
			else if ('A' <= c && c <= 'F')
				return (byte)(10 + c - 'A');
			else if ('a' <= c && c <= 'f')
				return (byte)(10 + c - 'a');
			else
				throw new ArgumentException("c");
		}
	}
}
