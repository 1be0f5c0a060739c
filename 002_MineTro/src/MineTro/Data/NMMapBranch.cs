/*
 * Exports a branch and its subtree for Screenwriter in three forms: a binary FCF stream of tagged
 * paragraphs, plain or RTF-wrapped text in a StringBuilder, and a styled PowerGui document. Each
 * export method first checks the hidden flag. Depending on the option flags, it then emits the
 * branch text, the screenplay lines, attached text areas and notes, and a closing rule, and
 * recurses into the children in order. The screenplay rich text is created lazily and its
 * replacement is recorded for undo. Its edits raise ScreenwriterTextChanged, and the suffix icons
 * are re-laid out when the branch gains or loses text. Suffix image offsets are a running sum of
 * 19-unit slots in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using MineTro.Data.Collections;
using MineTro.Data.Graphics;
using MineTro.Data.Utils;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using NScribe;

namespace MineTro.Data
{
    [Serializable]
	public partial class NMMapBranch : NMBase, ICommonDataObject, IUndoSource, IXmlSerializable
	{



		#region Screenwriter

		/// <summary>
		/// Backing field for ScreenwriterText; it stays null until the getter first runs and
		/// creates it.
		/// </summary>
		private NMRichText _screenwriterText;
		/// <summary>
		/// Records whether the branch had screenplay text the last time OnScreenwriterTextChanged
		/// ran, so that method can detect a switch between empty and non-empty; it starts false.
		/// </summary>
		private bool _hadScreenwriterText = false;

		/// <summary>
		/// Exports and adds this node to a Screenwriter FCF file stream.
		/// </summary>
		public void AddScreenWriterFcf ( SCRIPT_EXPORT args, Stream data )
		{
			// Returning here also skips the recursion at the end, so a hidden branch drops its
			// whole subtree unless hidden branches are included.
			if ( IsHidden  &&  !args.HasFlag ( SCRIPT_EXPORT.INCLUDE_HIDDEN_BRANCHES ) )
			{
				return;
			}

			// This branch's own content is written only when branches without script are wanted or
			// it has screenplay text; the children are visited in either case.
			if ( args.HasFlag ( SCRIPT_EXPORT.INCLUDE_BRANCHES_WITHOUT_SCRIPT ) ||  ScreenwriterText.Length > 0 )
			{
				if ( args.HasFlag ( SCRIPT_EXPORT.INCLUDE_TEXT ) )
				{
					var sb = new StringBuilder ( );
					// With outline numbers displayed, a number such as "1.2" is written as "1.2 "
					// before the branch text, all in one General paragraph.
					if ( Map.DisplayingOutlineNumbers  &&  !String.IsNullOrEmpty ( OutlineNumber ) )
					{
						sb.Append ( OutlineNumber );
						sb.Append ( ' ' );
					}
					sb.Append ( this.EnclosedTextArea.Text.String );

					AppendParagraph ( data, ScreenWriterXml.SWStyle.General, sb.ToString ( ) );
				}

				if ( args.HasFlag ( SCRIPT_EXPORT.INCLUDE_DISABLED_BRANCHES )  || PrintScreenWriterText )
				{
					// Each line of the rich text becomes one FCF paragraph.
					for ( int i = 0;  i < ScreenwriterText.Text.LineCount;  i++ )
					{
						var line = ScreenwriterText.Text.Text.GetLine ( i );
						if ( line.Length > 0 && line [ line.Length - 1 ] == '\n' )
						{
							// Drops the trailing newline, since AppendParagraph writes its own
							// carriage return as the paragraph terminator.
							line.Length--;
						}
						string str = line.ToString ( );

						// Parenthetical lines are wrapped in parentheses, the listed styles pass
						// through unchanged, and Undefined or any other style is written as
						// General.
						var docStyle = ScreenWriterXml.GetStyle ( ScreenwriterText.Text, i );
						switch ( docStyle )
						{
						case ScreenWriterXml.SWStyle.Parenthetical:
							str = "(" + str + ")";
							break;
						case ScreenWriterXml.SWStyle.Scene:
						case ScreenWriterXml.SWStyle.Action:
						case ScreenWriterXml.SWStyle.CharacterName:
						case ScreenWriterXml.SWStyle.Dialogue:
						case ScreenWriterXml.SWStyle.Transition:
						case ScreenWriterXml.SWStyle.Shot:
						case ScreenWriterXml.SWStyle.Title:
						case ScreenWriterXml.SWStyle.General:
							break;
						// Older ScreenWriter doesn't support indents.  It just recognizes these styles.
						case ScreenWriterXml.SWStyle.Undefined:
						default:
							docStyle = ScreenWriterXml.SWStyle.General;
							break;
						}

						AppendParagraph ( data, docStyle, str );
					}
				}

				if ( args.HasFlag ( SCRIPT_EXPORT.INCLUDE_TEXT )  &&  args.HasFlag ( SCRIPT_EXPORT.INCLUDE_ATTACHED_TEXT ) )
				{
					// Only attached graphics that are NMTextArea with non-empty text are exported,
					// each preceded by a separator line of plus signs.
					foreach ( NMGraphic att in AttachedGraphics )
					{
						if ( !(att is NMTextArea att_text) || att_text.Text.Length <= 0 )
						{
							continue;
						}

						AppendParagraph ( data, ScreenWriterXml.SWStyle.General, "+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++" );
						AppendParagraph ( data, ScreenWriterXml.SWStyle.General, att_text.Text.String );
					}
				}

				if ( args.HasFlag ( SCRIPT_EXPORT.INCLUDE_TEXT )  &&  args.HasFlag ( SCRIPT_EXPORT.INCLUDE_LONG_TEXT ) )
				{
					foreach ( NMAttachedText att_text in this.BranchNotes )
					{
						// Notes with null or empty text are skipped, so no empty separator block
						// is written for them.
						if ( att_text.Text == null || att_text.Text.Length <= 0 )
						{
							continue;
						}
						AppendParagraph ( data, ScreenWriterXml.SWStyle.General, "+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++" );
						AppendParagraph ( data, ScreenWriterXml.SWStyle.General, att_text.Text.String );
					}
				}

				if ( args.HasFlag ( SCRIPT_EXPORT.INCLUDE_TEXT ) )
				{
					// A line of dashes closes this branch's block whenever text is included, even
					// if no script lines were written.
					AppendParagraph ( data, ScreenWriterXml.SWStyle.General, "-------------------------------------------------------------" );
				}
			}

			// Recursion into all children.
			foreach ( NMMapBranch item in Children )
			{
				item.AddScreenWriterFcf ( args, data );
			}
		}

		/// <summary>
		/// Writes one paragraph record: the 4-byte "FTXT" tag, a 4-byte length, a 4-byte element
		/// code, the text bytes, then a single carriage return. Encoding.ASCII turns any non-ASCII
		/// character into '?'.
		/// </summary>
		private void AppendParagraph ( Stream data, ScreenWriterXml.SWStyle style, string str )
		{
			var textBytes = Encoding.ASCII.GetBytes ( str );

			// 4 bytes of 'FTXT' section header.
			var ftxt = Encoding.GetEncoding ( 1252 ).GetBytes ( "FTXT" );
			data.Write ( ftxt, 0, ftxt.Length );

			// byte length of the next rest of the following FTXT section (little-endian 
			// 4 bytes)
			var ftxtlength = 4 + textBytes.Length + 1;

			// BitConverter turns the int into exactly 4 bytes in the machine's byte order.
			var contentLength = BitConverter.GetBytes ( ftxtlength );
			data.Write ( contentLength, 0, contentLength.Length );

			// 4 bytes for the 'element type' recognized by ScreenWriter.
			// eg. scene, action, character, dialog, shot, etc.
			int component = 0;
			// Maps the style to its element code. Title shares code 2 with Action, Shot keeps code
			// 0, and General together with any unlisted style gets 7.
			switch ( style )
			{
			case ScreenWriterXml.SWStyle.Scene:
				component = 1;
				break;
			case ScreenWriterXml.SWStyle.Action:
				component = 2;
				break;
			case ScreenWriterXml.SWStyle.CharacterName:
				component = 3;
				break;
			case ScreenWriterXml.SWStyle.Parenthetical:
				component = 4;
				break;
			case ScreenWriterXml.SWStyle.Dialogue:
				component = 5;
				break;
			case ScreenWriterXml.SWStyle.Transition:
				component = 6;
				break;
			case ScreenWriterXml.SWStyle.Shot:
				component = 0;
				break;
			case ScreenWriterXml.SWStyle.Title:
				component = 2;
				break;
			case ScreenWriterXml.SWStyle.General:
			default:
				component = 7;
				break;
			}

			var elementbytes = BitConverter.GetBytes ( component );
			data.Write ( elementbytes, 0, elementbytes.Length );

			// write the text of this branch.
			data.Write ( textBytes, 0, textBytes.Length );

			// \r at the end to signal termination of this paragraph. SW doesn't appreciate \n. 
			data.Write ( new byte [ ] { 13 }, 0, 1 );
		}

		/// <summary> Exports and adds this node to a plain text stream. </summary>
		public void AddScreenWriterText ( SCRIPT_EXPORT args, StringBuilder builder )
		{
			// When this flag is set, every output paragraph is wrapped in an RTF group opened by a
			// \pard control string and closed by \par}; a newline follows each paragraph either
			// way.
			var useRtfCommands = (args & SCRIPT_EXPORT.INCLUDE_RTF_COMMANDS) != 0;

			if ( IsHidden  &&  !args.HasFlag ( SCRIPT_EXPORT.INCLUDE_HIDDEN_BRANCHES ) )
			{
				return;
			}

			if ( args.HasFlag ( SCRIPT_EXPORT.INCLUDE_BRANCHES_WITHOUT_SCRIPT ) ||  ScreenwriterText.Length > 0 )
			{
				if ( args.HasFlag ( SCRIPT_EXPORT.INCLUDE_TEXT ) )
				{
					// The branch's own text uses the same paragraph controls (\s9) as the General
					// style.
					if ( useRtfCommands )
						builder.Append ( @"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 " );

					// Outline numbers shouldn't be forgotten.
					if ( Map.DisplayingOutlineNumbers  &&  !String.IsNullOrEmpty ( OutlineNumber ) )
					{
						builder.Append ( OutlineNumber );
						builder.Append ( ' ' );
					}
					builder.Append ( this.EnclosedTextArea.Text.String );

					if ( useRtfCommands )
						builder.Append ( @"\par}" );
					builder.Append ( "\n" );
				}

				if ( args.HasFlag ( SCRIPT_EXPORT.INCLUDE_DISABLED_BRANCHES )  ||  PrintScreenWriterText )
				{
					for ( int i = 0;  i < ScreenwriterText.Text.LineCount;  i++ )
					{
						var line = ScreenwriterText.Text.Text.GetLine ( i );
						if ( line.Length > 0 && line [ line.Length - 1 ] == '\n' )
						{
							line.Length--;
						}
						string str = line.ToString ( );

						var docStyle = ScreenWriterXml.GetStyle ( ScreenwriterText.Text, i );
						// Only Parenthetical changes the text itself; the other styles only select
						// the RTF prefix below.
						switch ( docStyle )
						{
						case ScreenWriterXml.SWStyle.Parenthetical:
							str = "(" + str + ")";
							break;
						}

						if ( useRtfCommands )
						{
							// Each style selects its own alignment, capitals, spacing before, and
							// indents; Undefined and unlisted styles get the same prefix as
							// General.
							switch ( docStyle )
							{
							case ScreenWriterXml.SWStyle.Scene:
								builder.Append ( @"{\pard\plain \ql \caps\sb240\f0\fs24\s1\fi0\ri144\li2160 " );
								break;
							case ScreenWriterXml.SWStyle.Action:
								builder.Append ( @"{\pard\plain \ql \sb240\f0\fs24\s2\fi0\ri144\li2160 " );
								break;
							case ScreenWriterXml.SWStyle.CharacterName:
								builder.Append ( @"{\pard\plain \ql \caps\sb240\f0\fs24\s3\fi0\ri144\li5328 " );
								break;
							case ScreenWriterXml.SWStyle.Parenthetical:
								builder.Append ( @"{\pard\plain \ql \sb0\f0\fs24\s4\fi-140\ri3600\li4320 " );
								break;
							case ScreenWriterXml.SWStyle.Dialogue:
								builder.Append ( @"{\pard\plain \ql \sb0\f0\fs24\s5\fi0\ri2016\li3600 " );
								break;
							case ScreenWriterXml.SWStyle.Transition:
								builder.Append ( @"{\pard\plain \qr \caps\sb240\f0\fs24\s6\fi0\ri144\li2160 " );
								break;
							case ScreenWriterXml.SWStyle.Shot:
								builder.Append ( @"{\pard\plain \ql \caps\sb240\f0\fs24\s7\fi0\ri144\li2160 " );
								break;
							case ScreenWriterXml.SWStyle.Title:
								builder.Append ( @"{\pard\plain \qc \sb240\f0\fs24\s8\fi0\ri144\li2160 " );
								break;
							case ScreenWriterXml.SWStyle.General:
								builder.Append ( @"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 " );
								break;

							// Older ScreenWriter doesn't support indents.  It just recognizes these styles.
							case ScreenWriterXml.SWStyle.Undefined:
							default:
								builder.Append ( @"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 " );
								break;
							}
						}

						builder.Append ( str );

						if ( useRtfCommands )
							builder.Append ( @"\par}" );
						builder.Append ( "\n" );
					}
				}

				if ( args.HasFlag ( SCRIPT_EXPORT.INCLUDE_TEXT )  &&  args.HasFlag ( SCRIPT_EXPORT.INCLUDE_ATTACHED_TEXT ) )
				{
					// Same filter as the FCF export: only non-empty text areas are written, each
					// as a plus-sign separator paragraph followed by the text paragraph.
					foreach ( NMGraphic att in AttachedGraphics )
					{
						if ( !(att is NMTextArea att_text) || att_text.Text.Length <= 0 )
						{
							continue;
						}
						if ( useRtfCommands )
							builder.Append ( @"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 " );
						builder.Append ( "+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++" );
						if ( useRtfCommands )
							builder.Append ( @"\par}" );
						builder.Append ( "\n" );

						if ( useRtfCommands )
							builder.Append ( @"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 " );
						builder.Append ( att_text.Text.String );
						if ( useRtfCommands )
							builder.Append ( @"\par}" );
						builder.Append ( "\n" );
					}
				}

				if ( args.HasFlag ( SCRIPT_EXPORT.INCLUDE_TEXT )  &&  args.HasFlag ( SCRIPT_EXPORT.INCLUDE_LONG_TEXT ) )
				{
					foreach ( NMAttachedText att_text in this.BranchNotes )
					{
						if ( att_text.Text == null || att_text.Text.Length <= 0 )
						{
							continue;
						}
						if ( useRtfCommands )
							builder.Append ( @"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 " );
						builder.Append ( "+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++" );
						if ( useRtfCommands )
							builder.Append ( @"\par}" );
						builder.Append ( "\n" );

						if ( useRtfCommands )
							builder.Append ( @"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 " );
						builder.Append ( att_text.Text.String );
						if ( useRtfCommands )
							builder.Append ( @"\par}" );
						builder.Append ( "\n" );
					}
				}

				// The dash line closes this branch's block, wrapped like any other paragraph when
				// RTF is on.
				if ( args.HasFlag ( SCRIPT_EXPORT.INCLUDE_TEXT ) )
				{
					if ( useRtfCommands )
						builder.Append ( @"{\pard\plain \ql \sb0\f0\fs24\s9\fi0\ri144\li2160 " );
					builder.Append ( "-------------------------------------------------------------" );
					if ( useRtfCommands )
						builder.Append ( @"\par}" );
					builder.Append ( "\n" );
				}
			}

			// Recursion into all children.
			foreach ( NMMapBranch item in Children )
			{
				item.AddScreenWriterText ( args, builder );
			}
		}

		/// <summary>Returns a document for export in Screenwriter.</summary>
		public PowerGui.Text.Document ToScreenWriterDocument ( SW_INCL options )
		{
			// Fills a new document from this branch down, so calling this on the map root exports
			// the whole tree.
			var doc = new PowerGui.Text.Document ( );
			AddToScreenWriterDocument ( options, doc );

			return doc;
		}
		/// <summary>
		/// Appends toAdd and applies the style to exactly the appended range. For example, if doc
		/// has length 10 and toAdd has length 5, characters 10 to 14 get the style. A null or empty
		/// toAdd adds nothing.
		/// </summary>
		private void AddSWDoc ( PowerGui.Text.Document doc, ScreenWriterXml.SWStyle style, PowerGui.Text.Document toAdd )
		{
			if ( toAdd == null || toAdd.Length == 0 )
				return;

			int oldLen = doc.Length;
			doc.Append ( toAdd );
			ScreenWriterXml.SetStyle ( doc, oldLen, doc.Length - oldLen, style );
		}

		/// <summary> Exports and adds this node to a formatted document. </summary>
		public void AddToScreenWriterDocument ( SW_INCL options, PowerGui.Text.Document doc )
		{
			if ( IsHidden  &&  !options.HasFlag ( SW_INCL.HIDDEN ) )
			{
				return;
			}

			// Check whether options are specifying anything to include
			if ( options.HasFlag ( SW_INCL.BR_WO_SCRIPT ) ||  ScreenwriterText.Length > 0 )
			{
				// temp is replaced with a new document before each block, so each call to AddSWDoc
				// styles only that block.
				var temp = new PowerGui.Text.Document ( );

				if ( options.HasFlag ( SW_INCL.MM_TEXT ) )
				{
					temp = new PowerGui.Text.Document ( );
					// Outline numbers shouldn't be forgotten.
					if ( Map.DisplayingOutlineNumbers  &&  !String.IsNullOrEmpty ( OutlineNumber ) )
					{
						// The outline number goes straight into doc, so it lies outside the range
						// that the following AddSWDoc call styles as General.
						doc.Append ( OutlineNumber );
						doc.Append ( " " );
					}
					temp.Append ( this.EnclosedTextArea.Text.Text );
					// The newline is added only when the branch text is non-empty, so an empty
					// branch adds nothing through AddSWDoc.
					if ( temp.Length > 0 )
						temp.Append ( "\n" );

					AddSWDoc ( doc, ScreenWriterXml.SWStyle.General, temp );
				}

				// Script inclusion here is controlled by SW_INCL.ALL_SCRIPT or the branch's own
				// PrintScreenWriterText setting.
				if ( options.HasFlag ( SW_INCL.ALL_SCRIPT )  ||  PrintScreenWriterText )
				{
					// The script text is appended directly rather than through AddSWDoc, so no
					// General style is applied over it here.
					doc.Append ( ScreenwriterText.Text );
					if ( ScreenwriterText.Length > 0 )
						doc.Append ( "\n" );
				}

				if ( options.HasFlag ( SW_INCL.MM_TEXT )  &&  options.HasFlag ( SW_INCL.ATTACHED_GR_TEXT ) )
				{
					foreach ( NMGraphic att in AttachedGraphics )
					{
						if ( !(att is NMTextArea att_text) || att_text.Text.Length <= 0 )
						{
							continue;
						}

						temp = new PowerGui.Text.Document ( );
						temp.Append ( "+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++\n" );
						temp.Append ( att_text.Text.String );
						temp.Append ( "\n" );

						AddSWDoc ( doc, ScreenWriterXml.SWStyle.General, temp );
					}
				}

				if ( options.HasFlag ( SW_INCL.MM_TEXT )  &&  options.HasFlag ( SW_INCL.LONG_TEXT ) )
				{
					foreach ( NMAttachedText att_text in this.BranchNotes )
					{
						if ( att_text.Text == null || att_text.Text.Length <= 0 )
						{
							continue;
						}

						temp = new PowerGui.Text.Document ( );
						temp.Append ( "+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++\n" );
						temp.Append ( att_text.Text.String );
						temp.Append ( "\n" );

						AddSWDoc ( doc, ScreenWriterXml.SWStyle.General, temp );
					}
				}

				if ( options.HasFlag ( SW_INCL.MM_TEXT ) )
				{
					temp = new PowerGui.Text.Document ( );
					temp.Append ( "-------------------------------------------------------------\n" );
					AddSWDoc ( doc, ScreenWriterXml.SWStyle.General, temp );
				}
			}

			// Recursion into all children.
			foreach ( NMMapBranch item in Children )
			{
				item.AddToScreenWriterDocument ( options, doc );
			}
		}

		/// <summary>
		/// Scene-heading lines of the screenplay text; an empty list when there is none.
		/// </summary>
		public IEnumerable<string> ScreenwriterScenes
		{
			get
			{
				if ( HasScreenwriterText )
					return GetAllLinesWithScreenwritingStyleFromDocument ( ScreenWriterXml.SWStyle.Scene, ScreenwriterText );
				else
					return new List<string> ( );
			}
		}
		public IEnumerable<string> ScreenwriterCharacters
		{
			get
			{
				if ( HasScreenwriterText )
					return GetAllLinesWithScreenwritingStyleFromDocument ( ScreenWriterXml.SWStyle.CharacterName, ScreenwriterText );
				else
					return new List<string> ( );
			}
		}
		private IEnumerable<string> GetAllLinesWithScreenwritingStyleFromDocument ( ScreenWriterXml.SWStyle styleToFind, NMRichText text )
		{
			foreach ( PowerGui.Text.AttributedRange.AttributedItem item in text.Text.LineStyle )
			{
				ScreenWriterXml.SWStyle style = ScreenWriterXml.GetStyle ( item );
				if ( style == styleToFind )
				{
					for ( int i = 0;  i < item.Length;  i++ )
					{
						string str = text.Text.Text.GetLine ( i + item.Location ).ToString ( );

						yield return str;
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// Reading ScreenwriterText here creates the rich text object on first use; it is true only
		/// for non-empty text.
		/// </summary>
		public bool HasScreenwriterText { get { return ScreenwriterText != null  &&  ScreenwriterText.Length > 0; } }

		public virtual NMRichText ScreenwriterText
		{
			get
			{
				// Creates the screenwriter text on first access.
				if ( _screenwriterText == null ) {
					// The field is set directly and subscribed to TextChanged, so first access
					// records no undo step and leaves the branch clean.
					_screenwriterText = new NMRichText ( this );
					_screenwriterText.TextChanged += _screenwriterText_DocumentChanged;
				}

				return _screenwriterText;
			}

			internal set
			{
				// Returns early when the value equals the current one, so no undo entry or event
				// is produced.
				if ( object.Equals ( _screenwriterText, value ) )
					return;

				// The dirty flag, the undo entry, the handler move, and the event form one undo
				// group. Undo calls this setter again with the old value, which moves the
				// TextChanged handler back.
				using ( UndoManager.BeginGroup ( this, string.Format ( MsgStr.ChangeX, "ScreenwriterText" ) ) )
				{
					this.IsDirty = true;

					var oldValue = _screenwriterText;
					UndoManager.Add ( this, () => this.ScreenwriterText = oldValue );

					// The handler is detached from the old text so its later edits no longer raise
					// this branch's event.
					if ( _screenwriterText != null )
						_screenwriterText.TextChanged -= _screenwriterText_DocumentChanged;

					_screenwriterText = value;

					if ( _screenwriterText != null )
						_screenwriterText.TextChanged += _screenwriterText_DocumentChanged;

					OnScreenwriterTextChanged ( new GenericEventArgs<NMRichText> ( value ) );
				}
			}

		}

		/// <summary>
		/// Forwards edits made inside the current rich text as ScreenwriterTextChanged, inside
		/// their own undo group.
		/// </summary>
		void _screenwriterText_DocumentChanged ( object sender, GenericEventArgs<NMRichText> e )
		{
			using ( UndoManager.BeginGroup ( this, string.Format ( MsgStr.ChangeX, "Text" ) ) )
			{
				OnScreenwriterTextChanged ( e );
			}
		}

		/// <summary> Fires the ScreenwriterTextChanged event. </summary>
		/// <param name="e">An enumeration describing the new text.</param>
		protected virtual void OnScreenwriterTextChanged ( GenericEventArgs<NMRichText> e )
		{
			// Compares the previous state with the current one. Only a switch between empty and
			// non-empty re-lays out the suffix images, because that adds or removes the 19-unit
			// screenwriter slot in GetSuffixImageOffset.
			bool hadScreenwriterText = _hadScreenwriterText;
			_hadScreenwriterText = HasScreenwriterText;

			// so that changing screenwriter texts of branches causes a recalculation of icon positions.
			if ( hadScreenwriterText != HasScreenwriterText )
			{
				// This recalculates the cached positions of the screenwriter text indicator
				this.ResizeForSuffixImages ( );

				OnInvalidateArea ( BranchBounds );
			}

			if ( ScreenwriterTextChanged != null )
				ScreenwriterTextChanged ( this, e );
		}

		/// <summary>Occurs when the text changes.</summary>
		public event EventHandler<GenericEventArgs<NMRichText>> ScreenwriterTextChanged;
		/// <summary> Whether the screenwriter text is printed on the screenwriter script. </summary>
		public virtual bool PrintScreenWriterText
		{
			get
			{
				return _printScreenWriterText;
			}
			set
			{
				// Same pattern as the ScreenwriterText setter: an equal value is ignored,
				// otherwise the dirty flag, undo entry, and event are grouped.
				if ( object.Equals ( _printScreenWriterText, value ) )
					return;

				using ( UndoManager.BeginGroup ( this, string.Format ( MsgStr.ChangeX, "PrintScreenWriterText" ) ) )
				{
					this.IsDirty = true;

					var oldValue = _printScreenWriterText;
					UndoManager.Add ( this, () => this.PrintScreenWriterText = oldValue );

					_printScreenWriterText = value;

					// While the branch is loading, only the indicator repaint is skipped; the
					// change event still fires.
					if ( !IsLoading )
					{
						OnInvalidateArea ( BoundsOfScreenwriterTextIndicator ( ) );
					}

					OnPrintScreenWriterTextChanged ( new GenericEventArgs<bool> ( value ) );
				}
			}

		}

		protected virtual void OnPrintScreenWriterTextChanged ( GenericEventArgs<bool> e )
		{
			if ( PrintScreenWriterTextChanged != null ) {
				PrintScreenWriterTextChanged ( this, e );
			}
		}

		public event EventHandler<GenericEventArgs<bool>> PrintScreenWriterTextChanged;

		#endregion

		/// <summary>
		/// Returns the cached width to allow for other enclosed graphics.
		/// </summary>
		/// <returns>The total width to allow for other enclosed graphics.</returns>
		public float TotalWidthToAllowForOtherEnclosedGraphics()
		{
			// Returns the cached value without recomputing it;
			// CalculateTotalWidthToAllowForOtherEnclosedGraphics computes that value.
			return CachedEnclosedGraphicWidth;
		}

		/// <summary> Returns the cached width taken up by suffix images. </summary>
		public float TotalWidthForSuffixImages()
		{
			return CachedSuffixImageWidth;
		}

		/// <summary> Calculate the width taken up by suffix images in unzoomed scale. </summary>
		/// <remarks> This is used to establish the CachedSuffixImageWidth value. We offer a method here rather than just reading the value to remove any ambiguity, but really all calls should use the getter. </remarks>
		internal float CalculateTotalWidthForSuffixImages()
		{
			// Last matches none of the early returns, so the full sum of all slots is returned and
			// the index is not read.
			return GetSuffixImageOffset ( SuffixImageType.Last, -1 );
		}

		/// <summary>
		/// Suffix slots start at offset 3 and each takes 19 units, in this order: hyperlinks,
		/// notes, screenwriter indicator, checkbox, percent complete, priority. The result is where
		/// the requested type begins, and for Hyperlink and AttachedText the index picks an item
		/// within that group. For example, with 2 hyperlinks and 1 note with indicators shown,
		/// ScreenWriter starts at 3 + 38 + 19 = 60.
		/// </summary>
		internal float GetSuffixImageOffset ( SuffixImageType type, int index )
		{
			float offset = 3f;

			if ( type == SuffixImageType.Hyperlink )
				return offset + index * 19;

			offset += Hyperlinks.Count * 19;

			// Note indicators take no width when there is no map or text indicators are hidden.
			float textIndicatorWidth = (Map != null && !Map.HideTextIndicators.Value) ? 19 : 0;
			if ( type == SuffixImageType.AttachedText )
				return offset + index * textIndicatorWidth;

			offset += BranchNotes.Count * textIndicatorWidth;

			if ( type == SuffixImageType.ScreenWriter )
				return offset;

			// The screenwriter slot counts only when the branch has text and the map shows that
			// indicator.
			offset += HasScreenwriterText  &&  Map != null && !Map.HideSWTextIndicators.Value ? 19 : 0;

			if ( type == SuffixImageType.Checkbox )
				return offset;

			offset += (Map != null && !Map.HideAllCheckboxes.Value && ShowCheckBox ) ? 19 : 0;

			if ( type == SuffixImageType.PercentComplete )
				return offset;

			// A percentage of -1 is not displayed.
			offset += (Map != null && !Map.HidePercentComplete.Value && PercentageComplete > -1f ) ? 19 : 0;

			if ( type == SuffixImageType.Priority )
				return offset;

			offset += ( Map != null && !Map.HidePriorities.Value && Priority > 0 ) ? 19 : 0;

			return offset;
		}

		#region Calculations for ribbon fixups

		/// <summary>
		/// Counts the enclosed graphics, subtracting one for the first outline-number text area
		/// found. Each remaining graphic gets 19 units on top of a base of 3, and a shown outline
		/// number adds its own width plus 3. For example, 3 graphics including a 40-unit outline
		/// number give 3 + 2*19 + 40 + 3 = 84.
		/// </summary>
		internal float CalculateTotalWidthToAllowForOtherEnclosedGraphics ()
		{
			NMTextArea textGraphic = null;
			var imgGraphicCount = EnclosedGraphics.Count;
			foreach ( var gr in EnclosedGraphics )
			{
				// The assignment inside the condition keeps the text area for the width step
				// below, and break stops at the first match.
				if ( gr.IsOutlineNumber && (textGraphic = gr.Graphic as NMTextArea) != null )
				{
					imgGraphicCount--;
					break;
				}
			}

			float width = 3 + (imgGraphicCount * 19);
			// If the outline number is hidden, its graphic still leaves the 19-unit count, so it
			// adds no width at all.
			if ( ShowOutlineNumber  &&  textGraphic != null )
				width += textGraphic.Bounds.Width + 3f;

			return width;
		}

		#endregion
	};
}
