using System;
using System.Drawing;
using System.Windows.Forms;
using PowerGui.Controls;

namespace PowerGui.Cells
{
    /// <summary>
    /// Represents a cell displaying a <see cref="DateTime"/> value.
    /// </summary>
    public class TimeCell : StringCell
    {
        private TimeEditor editor;
        private bool        isEditable = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeCell"/> class.
        /// </summary>
        public TimeCell()
        {
            // The argument is used twice, so 14:05:30 shows as "14:05" with zero-padded 24-hour
            // hours and no seconds. This matches the editor below, which also hides seconds.
            this.Format = "{0:HH}:{0:mm}";
            this.HorizontalAlignment = StringAlignment.Far;
            this.editor = new TimeEditor();
            this.editor.ShowSeconds = false;

            this.editor.KeyDown += new KeyEventHandler(editor_KeyDown);
            this.editor.ValueChanged += new EventHandler(editor_ValueChanged);
            this.EditorType = EditorType.Bulk;
        }

        /// <summary>
        /// Gets or sets the time displayed in the cell when it is in edit mode.
        /// </summary>
        /// <value>The time value of the cell being edited.</value>
        public virtual DateTime? EditingTime
        {
            get
            {
                return editor.NullableValue;
            }
            set
            {
                editor.NullableValue = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is editable.
        /// </summary>
        /// <value>A value indicating whether this instance is editable.
        /// Setting it to false causes <see cref="EditingControl"/>
        /// to return null.</value>
        public virtual bool IsEditable
        {
            get { return this.isEditable; }
            set { this.isEditable = value; }
        }

        /// <summary>
        /// Gets the Control this cell uses to let the user edit its contents, or null if the cell is not editable.
        /// </summary>
        public override Control EditingControl
        {
            get
            {
                if (!IsEditable)
                    return null;

                return TimeEditor;
            }
        }

        /// <summary>
        /// Gets the time editor.
        /// </summary>
        /// <value>The time editor.</value>
        public TimeEditor TimeEditor
        {
            get { return editor; }
        }

        /// <summary>
        /// Gets or sets the editing control value.
        /// </summary>
        public override object EditingControlValue
        {
            get 
            {
                return EditingTime;
            }
            set
            {
                // A boxed nullable DateTime arrives as a plain DateTime. Null or any non-time
                // value loads the current time into the editor instead of leaving it empty.
                if (value is DateTime)
                    EditingTime = (DateTime)value;
                else if (value is DateTime?)
                    EditingTime = (DateTime?)value;
                else
                    EditingTime = DateTime.Now;
            }
        }

        private void editor_ValueChanged(object sender, EventArgs e)
        {
        }

        private void editor_KeyDown(object sender, KeyEventArgs e)
        {
            // Return commits and Escape cancels. Marking the key handled stops the editor from
            // acting on it as well.
            switch (e.KeyCode)
            {
                case Keys.Return:
                    e.Handled = true;
                    StopEditing();
                    break;
                case Keys.Escape:
                    e.Handled = true;
                    CancelEditing();
                    break;
            }
        }

        /// <summary>
        /// Renders the cell to the screen.
        /// </summary>
        /// <param name="e">The <see cref="PowerGui.Controls.CellPaintEventArgs"/> instance containing the event data.</param>
        /// <param name="str">The <see cref="System.String"/> representation of the value of the cell.</param>
        public override void Render(CellPaintEventArgs e, string str)
        {
            // A value of any other type draws nothing, so the cell appears blank rather than
            // showing str.
            if (e.Value is DateTime || e.Value is DateTime?)
                base.Render(e, str);
        }
    }
}
