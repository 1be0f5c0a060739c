using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ND = MineTro.Utils;

namespace PowerGui.Text

	{

	/// <summary>
	/// Builds a rich text document.
	/// </summary>
	[Serializable]
	public class Document :	ND.IUndoSource
		{
		/// <summary>
		/// Used for Drag 'n' Drop and Clipboard operations.
		/// </summary>
		public const string DataFormat = "PowerGui.Text.Document";

		/// <summary>
		/// Character that stands for a graphic object in the text.
		/// </summary>
		public const char OBJECT_REPLACEMENT_CHARACTER = '￼';

		/// <summary>
		/// Defines a not a character.
		/// </summary>
		public const char NOT_A_CHARACTER = '\uffff';

		/// <summary>
		/// Positions are held weakly so callers can drop them without unregistering. Dead entries
		/// are pruned during every insert and remove. The list is rebuilt in OnDeserialized.
		/// </summary>
		[NonSerialized]
		List<ND.WeakReference<Position>> marks;

		TextBuffer buffer;
		AttributedRange styles;
		AttributedRange lineStyles;
		RangedObject graphs;

		/// <summary>
		/// These wrappers wrap the current buffer and ranges. InitReadonly must run again whenever
		/// those fields are reassigned, as Subdocument does.
		/// </summary>
		[NonSerialized] ReadOnlyAttributedRange readLineStyle;
		[NonSerialized] ReadOnlyAttributedRange readTextStyle;
		[NonSerialized] ReadOnlyBuffer readText;
		[NonSerialized] ReadOnlyRangedObject readObjects;

		[NonSerialized] Position lastPosition;

		public	Document()
			:this("")
			{
			}

		public	Document(Image	img)
			:this(new ImageGraphic(img))
			{
			}

		public	Document(DocumentGraphic	obj)
			:this((IDictionary)null, (IDictionary)null, obj)
			{
			graphs.Set(0, obj);
			}

		public	Document(IDictionary textStyle, IDictionary lineStyle,	Image	img)
			:this(textStyle, lineStyle, new ImageGraphic(img))
			{
			}

		/// <summary>
		/// Initializes a new instance of the <see cref="Document"/> class.
		/// </summary>
		/// <param name="textStyle">Style of the text. The keys can be strings or <see cref="DocumentAttribute"/> values.</param>
		/// <param name="lineStyle">Style of each lines. The keys can be strings or <see cref="DocumentAttribute"/> values.</param>
		/// <param name="obj">graphic object.</param>
		public	Document(IDictionary textStyle, IDictionary lineStyle,	DocumentGraphic	obj)
			:this(textStyle, lineStyle, ""+OBJECT_REPLACEMENT_CHARACTER)
			{
			// The text is the single object replacement character, so offset 0 is the only place
			// the graphic can be attached.
			graphs.Set(0, obj);
			}

		public	Document(string text)
			:this((IDictionary)null, (IDictionary)null, text)
			{
			}

		public	Document(IDictionary textStyle, IDictionary lineStyle, string text)
			:this(textStyle, lineStyle, text == null ? null : new StringReader(text))
			{
			}

		public	Document(TextReader text)
			:this((IDictionary)null, (IDictionary)null, text)
			{
			}

		public	Document(IDictionary textStyle, IDictionary lineStyle)
			:this(textStyle, lineStyle, (TextReader)null)
			{
			}

		public	Document(IDictionary textStyle, IDictionary lineStyle, TextReader text)
			{
			// The buffer must exist first, because the other parts are sized from it: text styles
			// and graphics by character count, line styles by line count.
			buffer		= new TextBuffer(text);
			styles		= new AttributedRange(buffer.Length, textStyle);
			lineStyles	= new AttributedRange(buffer.LineCount, lineStyle);
			graphs		= new RangedObject(buffer.Length);
			marks		= new List<ND.WeakReference<Position>>();
			// LastPos is not added to marks. It derives its offset from Length, so edits never
			// need to move it.
			lastPosition= new	LastPos(this);

			InitReadonly();
			}

		void InitReadonly()
			{
			readLineStyle	= new	ReadOnlyAttributedRange(lineStyles);
			readTextStyle	= new	ReadOnlyAttributedRange(styles);
			readText		= new	ReadOnlyBuffer(buffer);
			readObjects		= new	ReadOnlyRangedObject(graphs);
			}

		/// <summary>
		/// Fields marked NonSerialized come back null after deserialization. They are recreated
		/// here so that positions and the read-only views work again. Event subscribers are not
		/// restored.
		/// </summary>
		[System.Runtime.Serialization.OnDeserialized]
		void	OnDeserialized(System.Runtime.Serialization.StreamingContext context)
			{
			marks = new List<ND.WeakReference<Position>>();
			lastPosition= new	LastPos(this);
			InitReadonly();
			}

		/// <summary>
		/// Returns the document as a string. 
		/// </summary>
		public override string ToString()
			{
			return buffer.ToString();
			}

		/// <summary>
		/// Raised when the document changes.
		/// </summary>
		[field: NonSerialized]
		public	event EventHandler<DocumentEventArgs> DocumentChanged;

		/// <summary>
		/// Raised when the document is about to change.
		/// It can cancel the change.
		/// </summary>
		[field: NonSerialized]
		public	event EventHandler<CancelDocumentEventArgs> DocumentWillChange;

		/// <summary>
		/// Calls all delegates interested in the <see cref="DocumentWillChange"/> event.
		/// </summary>
		/// <param name="dea">Informations in the event.</param>
		/// <returns>true if the change has been cancelled (dea.Cancel is set).</returns>
		protected bool	CancelDocumentChange(DocumentEventArgs dea)
			{
			CancelDocumentEventArgs ce = new CancelDocumentEventArgs(dea);
			OnDocumentWillChange(ce);
			return ce.Cancel;
			}

		/// <summary>
		/// Calls all delegates interested in the <see cref="DocumentWillChange"/> event.
		/// </summary>
		/// <param name="dea">Informations in the event, with the possibility to cancel it.</param>
		protected void	OnDocumentWillChange(CancelDocumentEventArgs dea)
			{
			if	( DocumentWillChange	!=	null
				)
				{
				DocumentWillChange(this, dea);
				}
			}

		/// <summary>
		/// Calls all delegates interested in the <see cref="DocumentChanged"/> event.
		/// </summary>
		/// <param name="dea">Informations in the event.</param>
		protected virtual void OnDocumentChanged(DocumentEventArgs dea)
			{
			if	( DocumentChanged	!=	null
				)
				{
				DocumentChanged(this, dea);
				}
			}

		/// <summary>
		/// Cancels the last edit, if there is one (<see cref="CanUndo"/>).
		/// </summary>
		public void	Undo()
			{
			if	( UndoManager	!=	null
				)
				{
				UndoManager.Undo();
				}
			}

		/// <summary>
		/// Redoes the last edit, if there is one (<see cref="CanRedo"/>).
		/// </summary>
		public void	Redo()
			{
			if	( UndoManager	!=	null
				)
				{
				UndoManager.Redo();
				}
			}

		/// <summary>
		/// <c>true</c> if <see cref="Undo"/> will undo anything.
		/// </summary>
		public bool	CanUndo
			{
			get
				{
				return UndoManager != null && UndoManager.Undos.Count > 0;
				}
			}

		/// <summary>
		/// <c>true</c> if <see cref="Redo"/> will redo anything.
		/// </summary>
		public bool	CanRedo
			{
			get
				{
				return UndoManager != null && UndoManager.Redos.Count > 0;
				}
			}

		/// <summary>
		/// Must be called by all editing methods to fire events and add the
		/// projected undo.
		/// </summary>
		/// <param name="dea">Edit informations.</param>
		protected virtual void Done(DocumentEventArgs dea)
			{
			using	( ND.UndoManager.BeginGroup(this, PowerGui.Properties.Resources.TextChange)
					)
				{
				if	( UndoManager	!=	null
					)
					{
					// The undo action and the change event run inside the group opened by
					// BeginGroup. Actions added by handlers while it is open fall in the same
					// group.
					ND.UndoManager.Add(this, new MineTro.Utils.SimpleAction(dea.Undo));
					}
				OnDocumentChanged(dea);
				}
			}

		/// <summary>
		/// The <see cref="MineTro.Utils.UndoManager"/> of the document or null if there is none.
		/// </summary>
		public MineTro.Utils.UndoManager UndoManager
			{
			get
				{
				return UndoSource.UndoManager;
				}
			}

		[NonSerialized]
		ND.IUndoSource undoSource = null;

		/// <summary>
		/// <see cref="MineTro.Utils.IUndoSource.UndoSource"></see>
		/// </summary>
		public virtual ND.IUndoSource UndoSource
			{
			get
				{
				// An undo manager is created on first access, so a document with no assigned
				// source still records its own history.
				if	( undoSource == null
					)
					{
					undoSource = new MineTro.Utils.UndoManager();
					}
				return undoSource;
				}
			set
				{
				undoSource = value;
				}
			}

		/// <summary>
		/// Creates a position at a given location.
		/// Positions moves automatically when the document change.
		/// Preserves associativity when an edit occurs at the position.
		/// </summary>
		/// <param name="offset">Location of the creates position.
		/// Must be &gt;= 0 and &lt;=<see cref="Length"/>.
		/// Outside range, it is clipped.</param>
		/// <returns>A position for the document.
		/// Because of associativity, there is always only a single position for a given
		/// location.</returns>
		public virtual Position CreatePosition(int offset)
			{
			// Out-of-range offsets are clipped rather than rejected: -3 becomes 0, and Length + 5
			// becomes Length. Each call registers a new weakly held position.
			if	( offset > Length
				)
				{
				offset = Length;
				}
			if	( offset < 0
				)
				{
				offset = 0;
				}
			Position p = new Position(offset);
			marks.Add(new ND.WeakReference<Position>(p));
			return p;
			}

		/// <summary>
		/// Appends a string at the end.
		/// </summary>
		/// <param name="text">Plain text without any style attributes.
		/// It can be null, in which case thre is no effect.</param>
		public void	Append(string text)
			{
			Replace(Length, 0, text);
			}

		/// <summary>
		/// Appends a document at the end.
		/// </summary>
		/// <param name="doc">Document to insert. Its attributes are kept. Must
		/// not be null.</param>
		public void	Append(Document doc)
			{
			Replace(Length, 0, doc);
			}

		/// <summary>
		/// Inserts a string at the given position.
		/// </summary>
		/// <param name="offset">Location of the insertion.
		/// Must be &gt;= 0 and &lt;= <see cref="Length"/>.</param>
		/// <param name="text">Plain text without any style attributes.
		/// It can be null, in which case thre is no effect.</param>
		public void	Insert(int offset, string text)
			{
			Replace(offset, 0, text);
			}
		/// <summary>
		/// Inserts a document at the given position.
		/// </summary>
		/// <param name="offset">Location of the insertion.
		/// Must be &gt;= 0 and &lt;= <see cref="Length"/>.</param>
		/// <param name="text">Document to insert. Its attributes are kept. Must
		/// not be null.</param>
		public void	Insert(int offset, Document text)
			{
			Replace(offset, 0, text);
			}

		/// <summary>
		/// Removes a part of the document.
		/// </summary>
		/// <param name="offset">Location of the removed text.
		/// Must be &gt;= 0 and &lt;= <see cref="Length"/>.</param>
		/// <param name="len">Length of the removed text.
		/// Must be &gt;= 0 and &lt;= <see cref="Length"/> - <paramref name="offset"/>.</param>
		public virtual void Remove(int offset, int len)
			{
			Replace(offset, len, (Document)null);
			}

		/// <summary>
		/// Replaces a part of the document with a string.
		/// </summary>
		/// <param name="offset">Location of the removed text.
		/// Must be &gt;= 0 and &lt;= <see cref="Length"/>.</param>
		/// <param name="len">Length of the removed text.
		/// Must be &gt;= 0 and &lt;= <see cref="Length"/> - <paramref name="offset"/>.</param>
		/// <param name="text">Plain text without any style attributes.
		/// It can be null, in which case it is the same as <see cref="Remove(int,int)"/>.</param>
		public void Replace(int offset, int len, string text)
			{
			// Plain text takes the text style at the offset and the style of the line containing
			// it, so inserted text continues the surrounding formatting.
			IDictionary	attrstext = TextStyle.GetAttributes(offset).Attributes;
			IDictionary	attrsline = LineStyle.GetAttributes(Text.GetLineIndex(offset)).Attributes;
			Replace(offset, len, new Document(attrstext, attrsline, text));
			}

		/// <summary>
		/// Replaces a part of the document with a read only document.
		/// </summary>
		/// <param name="offset">Location of the removed text.
		/// Must be &gt;= 0 and &lt;= <see cref="Length"/>.</param>
		/// <param name="len">Length of the removed text.
		/// Must be &gt;= 0 and &lt;= <see cref="Length"/> - <paramref name="offset"/>.</param>
		/// <param name="doc">Document providing the replacing text.
		/// It can be null, in which case it is the same as <see cref="Remove(int,int)"/>.</param>
		public void Replace(int offset, int len, ReadOnlyDocument doc)
			{
			Replace(offset, len, doc == null ? null : doc.document);
			}

		/// <summary>
		/// Replaces a part of the document with a document.
		/// </summary>
		/// <param name="offset">Location of the removed text.
		/// Must be &gt;= 0 and &lt;= <see cref="Length"/>.</param>
		/// <param name="len">Length of the removed text.
		/// Must be &gt;= 0 and &lt;= <see cref="Length"/> - <paramref name="offset"/>.</param>
		/// <param name="doc">Document providing the replacing text.
		/// It can be null, in which case it is the same as <see cref="Remove(int,int)"/>.</param>
		public virtual void Replace(int offset, int len, Document doc)
			{
			if	( len == 0	// && doc == null is not enough because empty documents would not compare
				&& (	doc == null
					||	doc.Length == 0
					)
				)
				{
				return;
				}

			Document	removed = null;

			if	( len	>	0
				)
				{
				// The removed part is copied before anything changes, so the event and the undo
				// action can restore it.
				removed = Subdocument(offset, len);
				}

			DocumentEventArgs dea =	new DocumentEventArgs(this, DocumentChangeType.TextChange, offset, (ReadOnlyDocument)removed, (ReadOnlyDocument)doc); 

			// Listeners can cancel here, before any state has been touched.
			if	( CancelDocumentChange(dea)
				)
				{
				return;
				}

			// The event and undo entry are produced only if the buffer or line styles actually
			// changed.
			if	( ReplaceImpl(offset, len, doc)
				)
				{
				Done(dea);
				}
			}

		/// <summary>
		/// Changes or add a graphical object to the object at a given offset.
		/// Deletes any object in the range, but keep other attributes.
		/// Notify change.
		/// </summary>
		/// <param name="offset">Offset of the start of the graphic.</param>
		/// <param name="gr">Graphic object to set.</param>
		public virtual void SetGraphic(int offset, DocumentGraphic gr)
			{
			if	(	offset < 0
				||	offset >= Length
				)
				{
				throw new ArgumentOutOfRangeException();
				}
			// Copying the one character keeps its text and styles. Only the graphic is swapped,
			// and replacing the character makes the whole change a single undoable edit.
			Document	oldstyle = Subdocument(offset, 1);
			oldstyle.graphs.Set(0, gr);
			Replace(offset, 1, oldstyle);
			}

		bool ReplaceImpl(int offset, int len, Document doc)
			{
			// Removal must come first, because the insert offset refers to the text after removal.
			// Both steps always run, and the result is true if either changed anything.
			bool	b1 = RemoveImpl(offset, len);
			bool	b2 = InsertImpl(offset, doc);
			return	b1
				?	true
				:	b2
				;
			}

		bool InsertImpl(int offset, Document text)
			{
			if	( text == null
				)
				{
				return false;
				}

			int		line;
			int		linepos;

			buffer.GetPosition(offset, out line, out linepos);

			// The inserted document's line styles replace the style of the line at the offset.
			// When the insertion starts mid-line, that line's own style is put back on it.
			Hashtable saveHT = lineStyles.GetAttributes(line).ToHashtable();

			lineStyles.Replace(line, 1, text.lineStyles);

			if	( linepos != 0
				)
				{
				lineStyles.SetAttributes(line, 1, saveHT);
				}

			// Even with no characters, the line styles may have been replaced above, so this still
			// counts as a change.
			if	( text.Length == 0
				)
				{
				return true;
				}

			buffer.Replace(offset, 0, text.buffer);
			styles.Replace(offset, 0, text.styles);
			graphs.Replace(offset, 0, text.graphs);

			// Iterating backwards keeps RemoveAt from skipping entries. A position at or after the
			// insertion point moves past the new text: inserting 3 characters at 4 moves a
			// position at 4 to 7.
			int i = marks.Count;
			while	( i-- > 0
					)
				{
				Position	p = marks[i].TypedTarget;
				if	( p == null
					)
					{
					marks.RemoveAt(i);
					}
				else
				if	( p.Offset >= offset
					)
					{
					p.Offset += text.Length;
					}
				}
			return	true;
			}

		bool RemoveImpl(int offset, int len)
			{
			if	( len == 0
				)
				{
				// A zero length returns before the bounds check, so any offset is accepted when
				// nothing is removed.
				return false;
				}
			if	(	offset < 0
				||	len < 0
				||	offset + len > buffer.Length
				)
				{
				throw new ArgumentOutOfRangeException();
				}

			int		line0;
			int		linepos0;
			int		fline0;

			// Line indexes are read before the buffer changes, because they refer to the old text.
			buffer.GetPosition(offset, out line0, out linepos0);

			int	line1 = buffer.GetLineIndex(offset + len); // last affected line

			fline0 = (linepos0 == 0) ? line0 : (line0+1); // First full line are the ones not being partialy removed

			buffer.Replace(offset, len, (string)null);
			styles.Remove(offset, len);
			if	( line1 > line0
				)
				{
				lineStyles.Remove(fline0, line1 - line0);
				}
			graphs.Remove(offset, len);

			// A position inside the removed range collapses to its start, and one after it shifts
			// left by len. Removing 3 characters at 4 moves 5 to 4 and 9 to 6.
			int i = marks.Count;
			while	( i-- > 0
					)
				{
				Position	p = marks[i].TypedTarget;
				if	( p == null
					)
					{
					marks.RemoveAt(i);
					}
				else
				if	( p.Offset >= offset
					&&	p.Offset < offset+len
					)
					{
					p.Offset = offset;
					}
				else
				if	( p.Offset >= offset
					)
					{
					p.Offset -= len;
					}
				}
			return	true;
			}

		internal void SetLineStyles(int iLine0, ReadOnlyAttributedRange newstyles)
			{
			if	( newstyles != null && newstyles.Length > 0)
				{
				// Old line styles are captured for the event and for undo. Lengths here count
				// lines, not characters.
				AttributedRange	oldstyle= lineStyles.Subrange(iLine0, newstyles.Length);
				DocumentEventArgs dea =	new DocumentEventArgs(this, DocumentChangeType.LineStyleChange, Text.GetLineOffset(iLine0), (ReadOnlyAttributedRange)oldstyle, newstyles); 
	
				if	( CancelDocumentChange(dea)
					)
					{
					return;
					}

				// Each run of newstyles sets its own number of lines, and iLine0 advances past it.
				for	( int i = 0 ; i < newstyles.Count ; i++
						)
					{
					lineStyles.SetAttributes(iLine0, newstyles[i].Length, (IDictionary)newstyles[i].Attributes);
					iLine0+=newstyles[i].Length;
					}
				Done(dea);
				}
			}

		/// <summary>
		/// Changes the styles of whole line(s).
		/// </summary>
		/// <param name="offset">Offset of a character of the line(s).</param>
		/// <param name="len">Length of the subrange to change.</param>
		/// <param name="styles">Attributes to replace the previous ones with.</param>
		public void SetLineStyles(int offset, int len, IDictionary styles)
			{
			if	( len < 0
				)
				{
				return;
				}
			int	iLine0, iLine1, iLineCol0;
			buffer.GetPosition(offset, out iLine0, out iLineCol0);
			buffer.GetPosition(offset + len, out iLine1, out iLineCol0);
			int	nbLine = iLine1 - iLine0 + 1;
			SetLineStyles(iLine0, (ReadOnlyAttributedRange)new AttributedRange(nbLine, styles));
			}

		/// <summary>
		/// Changes a single style attribute of whole line(s).
		/// </summary>
		/// <param name="offset">Offset of a character of the line(s).</param>
		/// <param name="len">Length of the text range.</param>
		/// <param name="key">Attribute to set.</param>
		/// <param name="value">Value to set.</param>
		public void SetLineStyle(int offset, int len, object key, object value)
			{
			if	( len < 0
				)
				{
				return;
				}
			int	iLine0, iLine1, iLineCol0;
			buffer.GetPosition(offset, out iLine0, out iLineCol0);
			buffer.GetPosition(offset + len, out iLine1, out iLineCol0);
			int	nbLine = iLine1 - iLine0 + 1;
			AttributedRange	range = lineStyles.Subrange(iLine0, nbLine);
			range.SetAttribute(0, nbLine, key, value);
			SetLineStyles(iLine0, (ReadOnlyAttributedRange)range);
			}

		/// <summary>
		/// Adds or change attribute in the whole line(s).
		/// </summary>
		/// <param name="offset">Offset of a character of the line(s).</param>
		/// <param name="len">Length of the subrange to change.</param>
		/// <param name="styles">Attributes to replace the previous ones with.</param>
		public void ApplyLineStyles(int offset, int len, IDictionary styles)
			{
			if	( len < 0
				||	styles == null
				||	styles.Count == 0
				)
				{
				return;
				}
			int	iLine0, iLine1, iLineCol0;
			buffer.GetPosition(offset, out iLine0, out iLineCol0);
			buffer.GetPosition(offset + len, out iLine1, out iLineCol0);
			int	nbLine = iLine1 - iLine0 + 1;
			AttributedRange	range = lineStyles.Subrange(iLine0, nbLine);
			range.AddAttributes(0, nbLine, styles);
			SetLineStyles(iLine0, (ReadOnlyAttributedRange)range);
			}

		/// <summary>
		/// Changes a style attribute of the range.
		/// </summary>
		/// <param name="offset">start of the subrange.</param>
		/// <param name="len">Length of the text subrange.</param>
		/// <param name="change">Any conversions are allowed from the lower check to the upper one.</param>
		public void ChangeLineStyle(int offset, int len, Converter<ReadonlyHashtable, ReadonlyHashtable> change)
			{
			if	( len < 0
				)
				{
				return;
				}
			int	iLine0, iLine1, iLineCol0;
			buffer.GetPosition(offset, out iLine0, out iLineCol0);
			buffer.GetPosition(offset + len, out iLine1, out iLineCol0);
			int	nbLine = iLine1 - iLine0 + 1;
			AttributedRange	range = lineStyles.Subrange(iLine0, nbLine);
			range.ChangeAttributes(0, nbLine, change);
			SetLineStyles(iLine0, (ReadOnlyAttributedRange)range);
			}

		/// <summary>
		/// Changes the styles of a text range.
		/// </summary>
		/// <param name="offset">start of the subrange.</param>
		/// <param name="newstyles">Should not be null. Length: length of the subrange. Key/Value: Attributes to replace the previous ones with.
		/// <remarks>This method is more efficient than <see cref="SetTextStyle(int,int,object,object)"/>
		/// because it minimize the events generated.</remarks></param>
		internal void SetTextStyles(int offset, ReadOnlyAttributedRange newstyles)
			{
			if	( newstyles != null && newstyles.Length > 0)
				{
				// Old character styles are captured for the event and for undo before the runs are
				// applied.
				AttributedRange	oldstyle= styles.Subrange(offset, newstyles.Length);
				DocumentEventArgs dea =	new DocumentEventArgs(this, DocumentChangeType.StyleChange, offset, (ReadOnlyAttributedRange)oldstyle, newstyles); 
	
				if	( CancelDocumentChange(dea)
					)
					{
					return;
					}

				// Each run's attributes replace those on its own span of characters, and the
				// offset advances by the run length.
				for	(	int	i = 0
						;	i < newstyles.Count
						;	i++
						)
					{
					styles.SetAttributes(offset, newstyles[i].Length, (IDictionary)newstyles[i].Attributes);
					offset+=newstyles[i].Length;
					}
				Done(dea);
				}
			}
			
		/// <summary>
		/// Changes the styles of a text subrange.
		/// </summary>
		/// <param name="offset">start of the subrange.</param>
		/// <param name="len">Length of the text subrange.</param>
		/// <param name="styles">Attributes to replace the previous ones with.</param>
		public void SetTextStyles(int offset, int len, IDictionary styles)
			{
			// Unlike the line versions, a zero length means no characters, so nothing is changed.
			if	( len <= 0
				)
				{
				return;
				}
			SetTextStyles(offset, (ReadOnlyAttributedRange)new AttributedRange(len, styles));
			}

		/// <summary>
		/// Changes a single style attribute of a text range.
		/// If the range has more than one attribute,
		/// the other ones are kept unchanged for the whole range.
		/// </summary>
		/// <param name="offset">Start of the subrange.</param>
		/// <param name="len">Length of the text subrange.</param>
		/// <param name="key">Attribute to set.</param>
		/// <param name="value">Value to set.</param>
		public void SetTextStyle(int offset, int len, object key, object value)
			{
			if	( len <= 0
				)
				{
				return;
				}
			// The copy is edited and then applied as a whole, which yields one event and one undo
			// action instead of one per run.
			AttributedRange	range = styles.Subrange(offset, len);
			range.SetAttribute(0, len, key, value);
			SetTextStyles(offset, (ReadOnlyAttributedRange)range);
			}

		/// <summary>
		/// Adds or change attribute in the whole text range.
		/// </summary>
		/// <param name="offset">start of the subrange.</param>
		/// <param name="len">Length of the text subrange.</param>
		/// <param name="styles">Attributes to replace the previous ones with.</param>
		public void ApplyTextStyles(int offset, int len, IDictionary styles)
			{
			if	( len <= 0
				||	styles == null
				||	styles.Count == 0
				)
				{
				return;
				}
			// this.styles is needed because the parameter named styles hides the field.
			AttributedRange	range = this.styles.Subrange(offset, len);
			range.AddAttributes(0, len, styles);
			SetTextStyles(offset, (ReadOnlyAttributedRange)range);
			}

		/// <summary>
		/// Changes a style attribute of the range.
		/// </summary>
		/// <param name="offset">start of the subrange.</param>
		/// <param name="len">Length of the text subrange.</param>
		/// <param name="change">Any conversions are allowed from the lower check to the upper one.</param>
		public void ChangeTextStyle(int offset, int len, Converter<ReadonlyHashtable, ReadonlyHashtable> change)
			{
			if	( len <= 0
				)
				{
				return;
				}
			AttributedRange	range = styles.Subrange(offset, len);
			range.ChangeAttributes(0, len, change);
			SetTextStyles(offset, (ReadOnlyAttributedRange)range);
			}

		/// <summary>
		/// The position after the last character of the document.
		/// Position outside the document automatically move to it.
		/// This property always return a position that refer to it.
		/// </summary>
		public Position	LastPosition
			{
			get
				{
				return lastPosition;
				}
			}

		/// <summary>
		/// The -1 passed to the base is never seen, because Offset is overridden. The position
		/// always reports the current end of the document.
		/// </summary>
		class LastPos : Position
			{
			Document document;
			public LastPos(Document doc)
				:base(-1)
				{
				document = doc;
				}
			public override int Offset
				{
				get
					{
					return document.Length; // optimization
					}
				}
			public override bool Equals(object obj)
				{
				if	( obj is Position
					)
					{
					Position p2 = (Position)obj;
					return	Offset == p2.Offset;
					}
				else
					{
					return false;
					}
				}
			public override int GetHashCode()
				{
				return -1;
				}
			}

		/// <summary>
		/// Number of character.
		/// </summary>
		public int Length
			{
			get
				{
				return buffer.Length;
				}
			}

		/// <summary>
		/// Number of lines in the document.
		/// </summary>
		public int LineCount
			{
			get
				{
				return buffer.LineCount;
				}
			}

		/// <summary>
		/// A collection that represent the line styles.
		/// </summary>
		public ReadOnlyAttributedRange LineStyle
			{
			get
				{
				return readLineStyle;
				}
			}

		/// <summary>
		/// A collection that represent the text styles.
		/// </summary>
		public ReadOnlyAttributedRange TextStyle
			{
			get
				{
				return readTextStyle;
				}
			}

		/// <summary>
		/// A indexer that returns a string that represent and modify the text content.
		/// </summary>
		public ReadOnlyBuffer Text
			{
			get
				{
				return readText;
				}
			}

		/// <summary>
		/// A collection that represent the graphical objects placed in the text.
		/// </summary>
		public ReadOnlyRangedObject Graphics
			{
			get
				{
				return readObjects;
				}
			}

		/// <summary>
		/// Returns the end of a document starting at the given offset.
		/// </summary>
		/// <param name="offset">Start location of the returned subdocument.
		/// Must be &gt;= 0 and &lt;= <see cref="Length"/>.</param>
		/// <returns>The document starting at offset and ending at the end of the document.</returns>
		public Document	Subdocument(int	offset)
			{
			return Subdocument(offset, Length-offset);
			}

		/// <summary>
		/// Returns a range of a document.
		/// </summary>
		/// <param name="offset">Start location of the subdocument to extract.
		/// Must be &gt;= 0 and &lt;= <see cref="Length"/>.</param>
		/// <param name="len">Length of the text subdocument.
		/// Must be &gt;= 0 and &lt;= <see cref="Length"/> - <paramref name="offset"/>.</param>
		/// <returns>A document that contains the range in the range [0, <paramref name="len"/>[.</returns>
		public Document	Subdocument(int	offset, int	len)
			{
			int	iLine0, iLine1, iLineCol0;
			buffer.GetPosition(offset, out iLine0, out iLineCol0);
			buffer.GetPosition(offset + len, out iLine1, out iLineCol0);
			// The empty parts created by this constructor are replaced by slices of this document,
			// so the read-only views must be rebuilt to wrap the new parts.
			Document	doc = new Document();
			doc.buffer = buffer.SubBuffer(offset, len);
			doc.styles = styles.Subrange(offset, len);
			// Line styles cover every line the range touches, inclusive of the line holding offset
			// + len.
			doc.lineStyles = lineStyles.Subrange(iLine0, iLine1 - iLine0 + 1);
			doc.graphs = graphs.Subrange(offset, len);
			doc.InitReadonly();
			return doc;
			}
		}

	/// <summary>
	/// A readonly version of <see cref="Document"/>.
	/// </summary>
	public class ReadOnlyDocument
		{
		/// <summary>
		/// The read write document.
		/// </summary>
		internal Document document;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReadOnlyDocument"/> class.
		/// </summary>
		/// <param name="doc">Document to expose readonly.</param>
		public ReadOnlyDocument(Document doc)
			{
			document = doc;
			if	( doc == null
				)
				{
				throw new ArgumentNullException();
				}
			}

		/// <summary>
		/// A readonly collection that represent the line styles.
		/// </summary>
		public ReadOnlyAttributedRange LineStyle
			{
			get
				{
				return document.LineStyle;
				}
			}

		/// <summary>
		/// A readonly collection that represent the text styles.
		/// </summary>
		public ReadOnlyAttributedRange TextStyle
			{
			get
				{
				return document.TextStyle;
				}
			}

		/// <summary>
		/// A readonly indexer that returns a string that represents the text content.
		/// </summary>
		public ReadOnlyBuffer Text
			{
			get
				{
				return document.Text;
				}
			}

		/// <summary>
		/// A readonly description of graphical objects in the text.
		/// </summary>
		public ReadOnlyRangedObject Objects
			{
			get
				{
				return document.Graphics;
				}
			}

		/// <summary>
		/// The position reprensenting the end of the document and managed automatically.
		/// </summary>
		public Position	LastPosition
			{
			get
				{
				return document.LastPosition;
				}
			}

		/// <summary>
		/// Number of character.
		/// </summary>
		public int Length
			{
			get
				{
				return document.Length;
				}
			}

		/// <summary>
		/// Number of lines in the document.
		/// </summary>
		public int LineCount
			{
			get
				{
				return document.LineCount;
				}
			}

		/// <summary>
		/// Returns a readonly document when the input parameter isn't null.
		/// </summary>
		/// <param name="doc">Input document.</param>
		public static explicit	operator ReadOnlyDocument(Document doc)
			{
			// Null maps to null so callers can pass a missing document straight through, as
			// Replace does for removal.
			if	( doc == null
				)
				{
				return null;
				}
			return new ReadOnlyDocument(doc);
			}
		}

	}
