using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace PowerGui.Text.RtfRead
{
	/// <summary>
	/// An RTF text read into a tree: groups hold their keywords, control symbols and text in
	/// order. Consecutive characters make a single text node.
	/// </summary>
	public class RtfTree
	{
		RtfTreeNode root = new RtfTreeNode(RtfNodeType.Root, "", false, 0);

		public RtfTreeNode RootNode
		{
			get { return root; }
		}

		public void LoadRtfFile(string path)
		{
			using (StreamReader reader = new StreamReader(path, Encoding.Default))
			{
				LoadRtf(reader);
			}
		}

		public void LoadRtf(TextReader reader)
		{
			root = new RtfTreeNode(RtfNodeType.Root, "", false, 0);
			RtfTreeNode current = root;
			RtfToken token;
			while ((token = ReadToken(reader)).Type != RtfTokenType.Eof)
			{
				switch (token.Type)
				{
					case RtfTokenType.GroupStart:
						RtfTreeNode group = new RtfTreeNode(RtfNodeType.Group, "", false, 0);
						current.AppendChild(group);
						current = group;
						break;
					case RtfTokenType.GroupEnd:
						// An unbalanced closing brace is ignored.
						if (current.ParentNode != null)
							current = current.ParentNode;
						break;
					case RtfTokenType.Keyword:
						current.AppendChild(new RtfTreeNode(RtfNodeType.Keyword, token.Key, token.HasParameter, token.Parameter));
						break;
					case RtfTokenType.Control:
						current.AppendChild(new RtfTreeNode(RtfNodeType.Control, token.Key, token.HasParameter, token.Parameter));
						break;
					case RtfTokenType.Text:
						int count = current.ChildNodes.Count;
						if (count > 0 && current.ChildNodes[count - 1].NodeType == RtfNodeType.Text)
							current.ChildNodes[count - 1].NodeKey += token.Key;
						else
							current.AppendChild(new RtfTreeNode(RtfNodeType.Text, token.Key, false, 0));
						break;
				}
			}
		}

		/// <summary>
		/// Reads the next token. Line breaks are not part of RTF text and are skipped; a space
		/// that ends a keyword belongs to the keyword.
		/// </summary>
		static RtfToken ReadToken(TextReader reader)
		{
			RtfToken token = new RtfToken();
			int c = reader.Read();
			while (c == '\r' || c == '\n')
				c = reader.Read();
			if (c == -1)
			{
				token.Type = RtfTokenType.Eof;
				return token;
			}
			if (c == '{')
			{
				token.Type = RtfTokenType.GroupStart;
				return token;
			}
			if (c == '}')
			{
				token.Type = RtfTokenType.GroupEnd;
				return token;
			}
			if (c != '\\')
			{
				token.Type = RtfTokenType.Text;
				token.Key = ((char)c).ToString();
				return token;
			}
			c = reader.Peek();
			if (c == -1)
			{
				token.Type = RtfTokenType.Eof;
				return token;
			}
			if (!IsLetter(c))
			{
				reader.Read();
				if (c == '\r' || c == '\n')
				{
					// A backslash before a line break stands for \par.
					token.Type = RtfTokenType.Keyword;
					token.Key = "par";
					return token;
				}
				token.Type = RtfTokenType.Control;
				token.Key = ((char)c).ToString();
				if (c == '\'')
				{
					string hex = "" + (char)reader.Read() + (char)reader.Read();
					int value;
					if (int.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out value))
					{
						token.HasParameter = true;
						token.Parameter = value;
					}
				}
				return token;
			}
			token.Type = RtfTokenType.Keyword;
			StringBuilder key = new StringBuilder();
			while (IsLetter(reader.Peek()))
				key.Append((char)reader.Read());
			token.Key = key.ToString();
			bool negative = false;
			if (reader.Peek() == '-')
			{
				reader.Read();
				negative = true;
			}
			StringBuilder digits = new StringBuilder();
			while (reader.Peek() >= '0' && reader.Peek() <= '9')
				digits.Append((char)reader.Read());
			if (digits.Length > 0)
			{
				token.HasParameter = true;
				token.Parameter = int.Parse(digits.ToString()) * (negative ? -1 : 1);
			}
			if (reader.Peek() == ' ')
				reader.Read();
			return token;
		}

		static bool IsLetter(int c)
		{
			return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
		}

		/// <summary>
		/// Font names by their \f number; numbers the table skips are null. Empty without a font
		/// table.
		/// </summary>
		public string[] GetFontTable()
		{
			List<string> names = new List<string>();
			RtfTreeNode table = FindDestination(root, "fonttbl");
			if (table != null)
			{
				int index = 0;
				StringBuilder name = new StringBuilder();
				ReadFontTable(table, ref index, name, names);
			}
			return names.ToArray();
		}

		static void ReadFontTable(RtfTreeNode group, ref int index, StringBuilder name, List<string> names)
		{
			foreach (RtfTreeNode node in group.ChildNodes)
			{
				switch (node.NodeType)
				{
					case RtfNodeType.Keyword:
						if (node.NodeKey == "f" && node.HasParameter)
						{
							index = node.Parameter;
							name.Length = 0;
						}
						break;
					case RtfNodeType.Group:
						// Ignorable destinations such as {\*\panose ...} hold no name.
						if (node.FirstChild == null || node.FirstChild.NodeKey != "*")
							ReadFontTable(node, ref index, name, names);
						break;
					case RtfNodeType.Text:
						foreach (char c in node.NodeKey)
						{
							if (c != ';')
							{
								name.Append(c);
								continue;
							}
							while (names.Count <= index)
								names.Add(null);
							names[index] = name.ToString().Trim();
							name.Length = 0;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Colours by their \cf number. An entry without colour values is the automatic colour,
		/// given as Color.Empty. Empty without a colour table.
		/// </summary>
		public Color[] GetColorTable()
		{
			List<Color> colors = new List<Color>();
			RtfTreeNode table = FindDestination(root, "colortbl");
			if (table != null)
			{
				int red = 0, green = 0, blue = 0;
				bool set = false;
				foreach (RtfTreeNode node in table.ChildNodes)
				{
					if (node.NodeType == RtfNodeType.Keyword)
					{
						switch (node.NodeKey)
						{
							case "red": red = node.Parameter; set = true; break;
							case "green": green = node.Parameter; set = true; break;
							case "blue": blue = node.Parameter; set = true; break;
						}
					}
					else if (node.NodeType == RtfNodeType.Text)
					{
						foreach (char c in node.NodeKey)
						{
							if (c != ';')
								continue;
							colors.Add(set ? Color.FromArgb(red, green, blue) : Color.Empty);
							red = green = blue = 0;
							set = false;
						}
					}
				}
			}
			return colors.ToArray();
		}

		/// <summary>
		/// The first group, in document order, whose first child is the keyword key.
		/// </summary>
		static RtfTreeNode FindDestination(RtfTreeNode parent, string key)
		{
			foreach (RtfTreeNode node in parent.ChildNodes)
			{
				if (node.NodeType != RtfNodeType.Group)
					continue;
				RtfTreeNode first = node.FirstChild;
				if (first != null && first.NodeType == RtfNodeType.Keyword && first.NodeKey == key)
					return node;
				RtfTreeNode found = FindDestination(node, key);
				if (found != null)
					return found;
			}
			return null;
		}
	}

	/// <summary>
	/// A node of an <see cref="RtfTree"/>.
	/// </summary>
	public class RtfTreeNode
	{
		RtfNodeType nodeType;
		string nodeKey;
		bool hasParameter;
		int parameter;
		RtfTreeNode parentNode;
		List<RtfTreeNode> childNodes = new List<RtfTreeNode>();

		public RtfTreeNode(RtfNodeType type, string key, bool hasParameter, int parameter)
		{
			nodeType = type;
			nodeKey = key;
			this.hasParameter = hasParameter;
			this.parameter = parameter;
		}

		public RtfNodeType NodeType { get { return nodeType; } }

		/// <summary>
		/// The keyword or control symbol without its backslash, or the text of a text node.
		/// </summary>
		public string NodeKey
		{
			get { return nodeKey; }
			internal set { nodeKey = value; }
		}

		public bool HasParameter { get { return hasParameter; } }
		public int Parameter { get { return parameter; } }
		public RtfTreeNode ParentNode { get { return parentNode; } }
		public List<RtfTreeNode> ChildNodes { get { return childNodes; } }

		public RtfTreeNode FirstChild
		{
			get { return childNodes.Count > 0 ? childNodes[0] : null; }
		}

		internal void AppendChild(RtfTreeNode node)
		{
			node.parentNode = this;
			childNodes.Add(node);
		}

		/// <summary>
		/// The first child of the given type, or null.
		/// </summary>
		public RtfTreeNode SelectSingleChildNodeByType(RtfNodeType type)
		{
			foreach (RtfTreeNode node in childNodes)
			{
				if (node.NodeType == type)
					return node;
			}
			return null;
		}

		public override string ToString()
		{
			return nodeType + ": " + nodeKey + (hasParameter ? parameter.ToString() : "");
		}
	}
}
