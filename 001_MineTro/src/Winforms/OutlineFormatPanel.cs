/*
 * A DotNetBar item panel that edits an ordered list of OutlineFormat values, shown as a row of
 * OutlineFormatButton items followed by one main button that always stays last. Clicking the main
 * button inserts a new button before it. Adding or removing items, or changing a button's format,
 * rebuilds the OutlineFormat array from the buttons in order. Setting that array raises
 * OutlineFormatChanged and rebuilds every button through UpdateUI, and _isUpdating keeps the
 * rebuild's own item changes from feeding back into the array.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using DevComponents.DotNetBar;
using MineTro.Data;
using MineTro.Properties;
using PowerGui.DotNetBar;

namespace MineTro.Winforms
{
    public class OutlineFormatPanel : ItemPanel
    {
        /// <summary>
        /// True only while UpdateUI runs, so the removals and insertions it makes do not rewrite
        /// the array it is reading.
        /// </summary>
        private bool _isUpdating = false;
        #region Interface State

        private ButtonItem _mainButton = new ButtonItem();

        #region Private
        #endregion
        #endregion

        #region Interface
        #region Construction
        public OutlineFormatPanel()
        {
            _mainButton.Image = MineTro.Properties.Resources.ExpandOverlayImage;
            Items.Add(_mainButton);

            _mainButton.Click += _mainButton_Click;
            ItemAdded += OutlineFormatPanel_ItemsChanged;
            ItemRemoved += OutlineFormatPanel_ItemsChanged;
        }

        #endregion

        #region Destruction

        #endregion

        #region Public

        /// <summary>
        /// The main button is skipped, so the array holds one entry per format button, in panel
        /// order. Each call assigns a new array, so the setter always sees a change: it raises the
        /// event and rebuilds every button from that array.
        /// </summary>
        private void OutlineFormatPanel_ItemsChanged(object sender, EventArgs e)
        {
            if (_isUpdating)
                return;

            List<OutlineFormat> current = new List<OutlineFormat>();

            foreach (object item in this.Items)
            {
                if (item is OutlineFormatButton)
                {
                    current.Add((item as OutlineFormatButton).OutlineFormat);
                }
            }
            this.OutlineFormat = current.ToArray();
        }

        /// <summary>
        /// The new button starts with its default format and is inserted just before the last item,
        /// which keeps the main button at the end; the insertion fires ItemAdded and so updates the
        /// array.
        /// </summary>
        void _mainButton_Click(object sender, EventArgs e)
        {
            OutlineFormatButton button = new OutlineFormatButton();
            button.DeleteClicked += outlineFormatButton_DeleteClicked;
            button.DeleteAllClicked += outlineFormatButton_DeleteAllClicked;
            button.OutlineFormatChanged += OutlineFormatPanel_ItemsChanged;
            button.AutoExpandOnClick = true;

            this.Items.Insert(this.Items.Count - 1, button);
        }

        /// <summary>
        /// Trace with [b1, b2, main]: the loop removes b1 and stops at two items, then the final
        /// removal takes b2, leaving only the main button. Each removal updates the array through
        /// ItemRemoved.
        /// </summary>
        void outlineFormatButton_DeleteAllClicked(object sender, EventArgs e)
        {
            while (this.Items.Count > 2)
            {
                this.Items.RemoveAt(0);
            }
            this.Items.RemoveAt(0);
        }

        /// <summary>
        /// Only senders of type NMPopupButtonItem are removed; anything else is ignored.
        /// </summary>
        void outlineFormatButton_DeleteClicked(object sender, EventArgs e)
        {
            if (sender is NMPopupButtonItem)
            {
                this.Items.Remove(sender as ButtonItem);
            }
        }

        /// <summary>
        /// Leading format buttons are removed until the main button is reached at index 0, then one
        /// button per array entry is inserted before the last item. The panel must therefore hold
        /// at least the main button.
        /// </summary>
        private void UpdateUI()
        {
            _isUpdating = true;
            try
            {
                while (this.Items[0] is OutlineFormatButton)
                {
                    this.Items.RemoveAt(0);
                }
                foreach (OutlineFormat format in this.OutlineFormat)
                {
                    OutlineFormatButton button = new OutlineFormatButton();
                    button.DeleteClicked += outlineFormatButton_DeleteClicked;
                    button.DeleteAllClicked += outlineFormatButton_DeleteAllClicked;
                    button.OutlineFormatChanged += OutlineFormatPanel_ItemsChanged;
                    button.AutoExpandOnClick = true;
                    button.OutlineFormat = format;

                    this.Items.Insert(this.Items.Count - 1, button);
                }
                this.Invalidate();
            }
            finally
            {
                _isUpdating = false;
            }
        }

        public event EventHandler OutlineFormatChanged;
      
        MineTro.Data.OutlineFormat[] _outlineFormat;
        public MineTro.Data.OutlineFormat[] OutlineFormat
        {
            get { return _outlineFormat; }
            set
            {
                // Compares references, not contents, so assigning a new array with the same values
                // still raises the event and rebuilds the buttons.
                if (_outlineFormat != value)
                {
                    _outlineFormat = value;
                    if (this.OutlineFormatChanged != null)
                    {
                        this.OutlineFormatChanged(this, EventArgs.Empty);
                    }
                    UpdateUI();
                }
            }
        }

        /// <summary>
        /// Returns a separate list copy; it is empty when no array has been set.
        /// </summary>
        public IList<MineTro.Data.OutlineFormat> GetOutlineFormat()
        {
            List<MineTro.Data.OutlineFormat> list = new List<MineTro.Data.OutlineFormat>();
            if (this.OutlineFormat != null)
            {
                foreach (MineTro.Data.OutlineFormat format in this.OutlineFormat)
                {
                    list.Add(format);
                }
            }
            return list;
        }

        /// <summary>
        /// A null argument is stored as an empty array, which still counts as a change.
        /// </summary>
        public void SetOutlineFormat(IList<MineTro.Data.OutlineFormat> array)
        {
            List<MineTro.Data.OutlineFormat> list = new List<MineTro.Data.OutlineFormat>();
            if (array != null)
            {
                foreach (MineTro.Data.OutlineFormat format in array)
                {
                    list.Add(format);
                }
            }
            this.OutlineFormat = list.ToArray();
        }



        #endregion
        #region Internal

        /// <summary>
        /// Maps each enum value to its NSOutlineFormat string; any value not listed falls back to
        /// the numeric string.
        /// </summary>
        private string GetNSStringForOutlineFormat(MineTro.Data.OutlineFormat format)
        {
            switch (format)
            {
                case MineTro.Data.OutlineFormat.Numeric:
                    return NSOutlineFormat.NS_FormatNumeric;
                case MineTro.Data.OutlineFormat.UpperCaseAlpha:
                    return NSOutlineFormat.NS_FormatUpperCaseAlpha;
                case MineTro.Data.OutlineFormat.LowerCaseAlpha:
                    return NSOutlineFormat.NS_FormatLowerCaseAlpha;
                case MineTro.Data.OutlineFormat.UpperCaseRoman:
                    return NSOutlineFormat.NS_FormatUpperCaseRoman;
                case MineTro.Data.OutlineFormat.LowerCaseRoman:
                    return NSOutlineFormat.NS_FormatLowerCaseRoman;
            }
            return NSOutlineFormat.NS_FormatNumeric;
        }
        /// <summary>
        /// The inverse mapping: any string that matches none of the four non-numeric constants
        /// yields Numeric.
        /// </summary>
        private MineTro.Data.OutlineFormat GetOutlineFormatFromNSString(string format)
        {
            if (format == NSOutlineFormat.NS_FormatLowerCaseAlpha)
            {
                return MineTro.Data.OutlineFormat.LowerCaseAlpha;
            }
            if (format == NSOutlineFormat.NS_FormatLowerCaseRoman)
            {
                return MineTro.Data.OutlineFormat.LowerCaseRoman;
            }
            if (format == NSOutlineFormat.NS_FormatUpperCaseAlpha)
            {
                return MineTro.Data.OutlineFormat.UpperCaseAlpha;
            }
            if (format == NSOutlineFormat.NS_FormatUpperCaseRoman)
            {
                return MineTro.Data.OutlineFormat.UpperCaseRoman;
            }
            return MineTro.Data.OutlineFormat.Numeric;
        }
        #endregion
        #region Internal Event Handlers
        #endregion
        #endregion
    }
}
