/*
 * Wraps an owner-drawn combo box that lists sample fonts, each drawn in its own face, and
 * publishes the chosen face name through SelectedFontname and its change event. LoadSampleFonts
 * fills the list from the sample-font helper at the control's font size, putting favorites first.
 * A confirmed selection moves that font's name to the newest end of the favorites provider's list,
 * trims the list to MaximumFavorites and moves the item to the top. The _selectionInProgress flag
 * stops the index changes made inside that work from running it again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace PowerGui.Controls
{
    public class ComboFont : Control
    {
        private ComboBox _comboBox;
        /// <summary>
        /// Set while the user browses with navigation keys, so highlighting an item does not
        /// reorder favorites; the selection handler clears it again.
        /// </summary>
        private bool _suspendFavorites;
        /// <summary>
        /// Reentrancy guard: moving an item and setting SelectedIndex or SelectedItem raise
        /// SelectedIndexChanged again, and those nested calls must do nothing.
        /// </summary>
        private bool _selectionInProgress;
        private string _selectedfontName;
        /// <summary>
        /// Backing delegate for the SelectedFontnameChanged event.
        /// </summary>
        private EventHandler<SelectedFontnameChangedEventArgs>
            SelectedFontnameChangedEvent;

        public ComboFont()
        {
            _comboBox = new ComboBox();
            _comboBox.Dock = DockStyle.Top;
            _comboBox.DrawMode = DrawMode.OwnerDrawFixed;
            _comboBox.DisplayMember = "Name";
            HookUpComboBoxEvents();
            Controls.Add(_comboBox);
            SetStyle(ControlStyles.StandardClick, false);
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.UserPaint, false);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, false);
            _comboBox.SelectedIndexChanged += 
                new EventHandler(_comboBox_SelectedIndexChanged);
            _comboBox.KeyDown += new KeyEventHandler(_comboBox_KeyDown);
            _comboBox.FormattingEnabled = true;
            FontChanged += 
                new EventHandler(ComboFontDecorating_FontChanged);
            _comboBox.SizeChanged += 
                new EventHandler(_comboBox_SizeChanged);
            SizeChanged += 
                new EventHandler(ComboFontDecorating_SizeChanged);
            // The provider must be set, and favorites enabled, before the list is first loaded, so
            // any stored favorites are placed at the top.
            FavoriteFontsProvider = new DefaultFavoriteFontsProvider();
            EnableFavorites = true;
            _comboBox.AutoCompleteCustomSource = 
                new AutoCompleteStringCollection();
            _comboBox.AutoCompleteMode = 
                AutoCompleteMode.Suggest;
            _comboBox.AutoCompleteSource = 
                AutoCompleteSource.CustomSource;
            // Each item is a Font at the control's own size; a FontChanged reload rebuilds the
            // list at the new size.
            LoadSampleFonts(Font.Size);
        }

        private void _comboBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // Enter confirms the highlighted item by running the selection handler directly.
                case Keys.Return:
                    _comboBox_SelectedIndexChanged(null,null);
                    break;
                // Navigation keys only move the highlight, so the favorites update is suspended
                // for the resulting index change.
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Up:
                case Keys.Down:
                    _suspendFavorites = true;
                    break;
                // Any other key, such as typing for the autocomplete suggestions, closes the open
                // list.
                default:
                    _comboBox.DroppedDown = false;
                    break;
            }
        }

        private void HookUpComboBoxEvents()
        {
            _comboBox.DrawItem += new DrawItemEventHandler(_comboBox_DrawItem);
        }

        private void _comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_selectionInProgress)
            {
                _selectionInProgress = true;
                int itemIndex = _comboBox.SelectedIndex;
                // Index -1 means nothing is selected; every real item, including the top one,
                // updates SelectedFontname.
                if (itemIndex >= 0 && itemIndex < _comboBox.Items.Count)
                {
                    Font selectedFont = _comboBox.Items[itemIndex] as Font;

                    // For example, with stored favorites Arial, Verdana and Tahoma (oldest first)
                    // and a maximum of 3, choosing Courier New gives Arial, Verdana, Tahoma,
                    // Courier New, and the loop below drops Arial.
                    if (_enableFavorites && (!_suspendFavorites))
                    {
                        if (FavoriteFontsProvider != null &&
                            FavoriteFontsProvider.FavoriteFonts != null)
                        {
                            // Works on a copy so that a name already present is moved to the
                            // newest end rather than added twice.
                            List<string> favoriteFonts = new List<string>(FavoriteFontsProvider.FavoriteFonts);

                            if (favoriteFonts.Contains(selectedFont.Name))
                            {
                                favoriteFonts.Remove(selectedFont.Name);
                            }

                            favoriteFonts.Add(selectedFont.Name);

                            while (favoriteFonts.Count > MaximumFavorites)
                            {
                                favoriteFonts.RemoveAt(0);
                            }
                            FavoriteFontsProvider.FavoriteFonts = favoriteFonts.ToArray();
                        }

                        // The chosen font becomes item 0, matching the newest-first order
                        // LoadSampleFonts uses, so the favorites stay together at the top.
                        _comboBox.Items.RemoveAt(itemIndex);
                        _comboBox.Items.Insert(0, selectedFont);
                        _comboBox.SelectedIndex = 0;
                    }
                    // Raises SelectedFontnameChanged only if the name differs from the stored one.
                    SelectedFontname = selectedFont.Name;
                }

                // Both flags are reset even when the index was -1, so the next key or selection
                // starts clean.
                _suspendFavorites = false;
                _selectionInProgress = false;
            }
        }

        public string SelectedFontname
        {
            get { return _selectedfontName; }
            set
            {
                // The name is stored before the combo box is touched. If selecting the item then
                // changes the index and runs the selection handler, its own assignment of the same
                // name is a no-op. A programmatic set can still update favorites that way.
                if (_selectedfontName != value)
                {
                    _selectedfontName = value;
                    Font selectedFont = GetItemByName(_selectedfontName);
                    if (selectedFont != null)
                    {
                        _comboBox.SelectedItem = selectedFont;
                    }
                    else
                    {
                        // A name with no matching item clears the selection, but the event still
                        // reports the new name.
                        _comboBox.SelectedIndex = -1;
                    }
                    FireSelectedFontnameChangedEvent();
                }
            }
        }

        public event EventHandler<SelectedFontnameChangedEventArgs> SelectedFontnameChanged
        {
            add { SelectedFontnameChangedEvent += value; }
            remove { SelectedFontnameChangedEvent -= value; }
        }

        private void FireSelectedFontnameChangedEvent()
        {
            if (SelectedFontnameChangedEvent != null)
            {
                SelectedFontnameChangedEvent(this, new SelectedFontnameChangedEventArgs(SelectedFontname));
            }
        }
        

        private void ComboFontDecorating_FontChanged(object sender, EventArgs e)
        {
            LoadSampleFonts(Font.Size);
        }

        /// <summary>
        /// The outer control's width drives the combo box; the combo box's height drives the outer
        /// control, so the two sizes stay in step.
        /// </summary>
        private void ComboFontDecorating_SizeChanged(object sender, EventArgs e)
        {
            _comboBox.Size = new Size(Width, _comboBox.Height);
        }

        private void _comboBox_SizeChanged(object sender, EventArgs e)
        {
            this.Size = new Size(Width, _comboBox.Height);
        }

        private void _comboBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e != null && e.Index > -1 && e.Index < _comboBox.Items.Count)
            {
                // Each name is rendered in its own font, trimmed with an ellipsis if it is wider
                // than the item.
                Font cboFont = _comboBox.Items[e.Index] as Font;
                e.DrawBackground();
                if ((e.State & DrawItemState.Focus) != 0)
                {
                    e.DrawFocusRectangle();
                }

                e.Graphics.TextRenderingHint = TextRenderingHint.SystemDefault;

                using (Brush brush = new SolidBrush(e.ForeColor))
                {
                    StringFormat stringFormat = new StringFormat();
                    stringFormat.Trimming = StringTrimming.EllipsisCharacter;
                    Rectangle itemBounds = e.Bounds;

                    TextRenderer.DrawText
                        (e.Graphics,
                        cboFont.Name,
                        cboFont,
                        itemBounds,
                        _comboBox.ForeColor,
                        Color.Transparent,
                        TextFormatFlags.EndEllipsis
                        | TextFormatFlags.NoPrefix
                        | TextFormatFlags.SingleLine
                        | TextFormatFlags.VerticalCenter
                        | TextFormatFlags.PreserveGraphicsClipping);
                }
                // The favorites are items 0 to Length - 1, so the separator goes under the last
                // favorite; with three favorites it is drawn under item 2.
                if (_enableFavorites
                    && FavoriteFontsProvider != null
                    && FavoriteFontsProvider.FavoriteFonts != null
                    && FavoriteFontsProvider.FavoriteFonts.Length > 0
                    && e.Index == FavoriteFontsProvider.FavoriteFonts.Length - 1)
                    DrawFavoriteSeperator(e.Bounds, e.Graphics);
            }
        }

        /// <summary>
        /// Draws two grey lines, one and three pixels above the item's bottom edge.
        /// </summary>
        private void DrawFavoriteSeperator(Rectangle itemBounds, Graphics g)
        {
            using (Pen pen = new Pen(SystemColors.GrayText))
            {
                g.DrawLine(pen, new Point(itemBounds.X, itemBounds.Y + itemBounds.Height - 1), new Point(itemBounds.X + itemBounds.Width, itemBounds.Y + itemBounds.Height - 1));
                g.DrawLine(pen, new Point(itemBounds.X, itemBounds.Y + itemBounds.Height - 3), new Point(itemBounds.X + itemBounds.Width, itemBounds.Y + itemBounds.Height - 3));
            }
        }

        private void LoadSampleFonts(float fontSize)
        {
            Font[] cfSampleFonts = MineTro.Utils.Drawing.Font.GetFontSamples(fontSize);
            List<Font> cfFonts = new List<Font>(cfSampleFonts.Length);
            

            if (EnableFavorites
                && FavoriteFontsProvider != null
                && FavoriteFontsProvider.FavoriteFonts != null
                && FavoriteFontsProvider.FavoriteFonts.Length > 0)
            {
                // Trims stored favorites first, so at most MaximumFavorites names are placed at
                // the top.
                CorrectMaximumFavoriteSize();

                string[] favArray = FavoriteFontsProvider.FavoriteFonts;

                // Walks the stored names from newest to oldest, so the most recent favorite
                // becomes item 0; a name matching several sample fonts adds all of them.
                for (int ii = favArray.Length - 1; ii >= 0; ii--)
                {
                    foreach (Font f in cfSampleFonts)
                        if (f.Name == favArray[ii])
                            cfFonts.Add(f);
                }

                // The remaining sample fonts follow in their original order, without repeating the
                // favorites.
                foreach (Font font in cfSampleFonts)
                {
                    if (!cfFonts.Contains(font))
                    {
                        cfFonts.Add(font);
                    }
                }
            }
            else
                cfFonts.AddRange(cfSampleFonts);
            
            Font[] fonts = cfFonts.ToArray();
            // The autocomplete names are rebuilt from the same ordered list as the items.
            _comboBox.AutoCompleteCustomSource.Clear();
            foreach (Font font in fonts)
            {
                _comboBox.AutoCompleteCustomSource.Add(font.Name);
            }

            if (fonts != null)
            {
                _comboBox.Items.Clear();
                _comboBox.Items.AddRange(fonts);
                _comboBox.DisplayMember = "Name";
            }
            
            SizeF cfSize = GetMaximumHeightAndMaximumWidth(fonts);
            // The dropdown is as wide as the widest measured font name, so names are not cut off
            // in the open list.
            _comboBox.DropDownWidth = (int) ((cfSize.Width)*1.0f);
        }

        /// <summary>
        /// Linear scan comparing names with string equality, so the match is case-sensitive;
        /// returns the first match, or null when none matches.
        /// </summary>
        public Font GetItemByName(string name)
        {
            foreach (var item in _comboBox.Items)
            {
                if (item is Font && (item as Font).Name == name)
                    return item as Font;
            }
            return null;
        }

        /// <summary>
        /// Returns SizeF object 'contating' largest height and width of n Fonts specified
        /// </summary>
        /// <param name="fonts"></param>
        /// <returns></returns>
        private SizeF GetMaximumHeightAndMaximumWidth(Font[] fonts)
        {
            SizeF maximumSize = new SizeF(0f, 0f);
            if (fonts != null)
            {
                SizeF tempSize;
                foreach (Font font in fonts)
                {
                    tempSize = GetSize4Font(font);
                    if (maximumSize.Height < tempSize.Height)
                        maximumSize.Height = tempSize.Height;
                    if (maximumSize.Width < tempSize.Width)
                        maximumSize.Width = tempSize.Width;
                }
            }
            return maximumSize;
        }

        /// <summary>
        /// Measures on a 1x1 bitmap's Graphics, so no window handle is needed.
        /// </summary>
        private static SizeF GetSize4Font(Font font)
        {
            SizeF maximumSize = new SizeF(0f, 0f);
            using (Bitmap bmp = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(bmp)) 
                {
                    maximumSize = g.MeasureString(font.Name, font);
                }
            }
            return maximumSize;
        }

        /// <summary>
        /// Keeps only the newest MaximumFavorites names, the tail of the array.
        /// </summary>
        private void CorrectMaximumFavoriteSize()
        {
            if (FavoriteFontsProvider != null
                && FavoriteFontsProvider.FavoriteFonts != null
                && FavoriteFontsProvider.FavoriteFonts.Length > MaximumFavorites)
            {
                string[] newFavorites = new string[MaximumFavorites];
                string[] oldFavorites = FavoriteFontsProvider.FavoriteFonts;
                // For example, with 7 stored names and a maximum of 5, copying starts at index 2
                // and keeps entries 2 to 6.
                Array.Copy(oldFavorites, oldFavorites.Length - MaximumFavorites, newFavorites, 0, MaximumFavorites);
                FavoriteFontsProvider.FavoriteFonts = newFavorites;
            }
        }
        /// <summary>
        /// No range check; the selection handler's trimming loop and CorrectMaximumFavoriteSize
        /// both read this value.
        /// </summary>
        private int _maximumFavorites = 5;

        public int MaximumFavorites
        {
            get { return _maximumFavorites; }
            set { _maximumFavorites = value; }
        }
        private bool _enableFavorites;

        public bool EnableFavorites
        {
            get { return _enableFavorites; }
            set { _enableFavorites = value; }
        }
        private ICustomFavoriteFontsProvider _favoriteFontsProvider;

        /// <summary>
        /// Null assignments are ignored, so the provider set in the constructor stays until it is
        /// replaced by another instance.
        /// </summary>
        public ICustomFavoriteFontsProvider FavoriteFontsProvider
        {
            get { return _favoriteFontsProvider; }
            set
            {
                if (value != null && _favoriteFontsProvider != value)
                {
                    _favoriteFontsProvider = value;
                }
            }
        }
    }

    /// <summary>
    /// Carries the newly selected face name to SelectedFontnameChanged handlers.
    /// </summary>
    public class SelectedFontnameChangedEventArgs : EventArgs
    {
        private string _fontname;

        public SelectedFontnameChangedEventArgs(string font)
        {
            _fontname = font;
        }

        public string Fontname
        {
            get { return _fontname; }
            set { _fontname = value; }
        }
    }

    class DefaultFavoriteFontsProvider : ICustomFavoriteFontsProvider
    {
        /// <summary>
        /// Static, so every instance of this provider, and every control using it, shares one
        /// favorites list for the life of the process.
        /// </summary>
        private static string[] favorites = new string[0];

        public string[] FavoriteFonts
        {
            get { return favorites; }
            set
            {
                // Compares array references; the selection handler always assigns a new array, so
                // FavoriteFontsChanged fires on every favorites update.
                if (favorites != value)
                {
                    favorites = value;
                    if (FavDeleg != null)
                    {
                        FavDeleg(this, EventArgs.Empty);
                    }
                }
            }
        }

        private EventHandler FavDeleg;
        public event EventHandler FavoriteFontsChanged
        {
            add { FavDeleg += value; }
            remove { FavDeleg -= value; }
        }
    }
}
