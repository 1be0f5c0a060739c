using System;
using System.Windows.Forms;

namespace PowerGui.Controls
{
    /// <summary>
    /// A class to display a date when one is available but allows
    /// null values to be displayed when there is no date.
    /// </summary>
    public class NullableDateTimePicker : DateTimePicker
    {
        /// <summary>
        /// Remembers the date and time format when displaying
        /// real values.
        /// </summary>
        private string oldCustomFormat;

        /// <summary>
        /// Remembers the Format so we can restore it when a non-null
        /// date is entered.
        /// </summary>
        private DateTimePickerFormat oldFormat = DateTimePickerFormat.Long;

        /// <summary>
        /// Set when there is no date to be displayed.
        /// </summary>
        private bool bIsNull = false;

        /// <summary>
        /// Some OnValueChanged() events are cosmetic and should
        /// be ignored.  This is a hack but it seems to work.
        /// </summary>
        private int ignoreChange = 0;
        #region Initialization and disposal
        public NullableDateTimePicker()
            : base()
        {
        }
        
        /// <summary>
        /// Runs when the control receives a window handle (hWnd).
        /// </summary>
        /// <param name="e">Provides data for this event.
        /// </param>
        protected override void OnHandleCreated(EventArgs e)
        {
            // The handle may be created again after it is destroyed, so subscribing here pairs
            // with the removal in OnHandleDestroyed and avoids a double subscription.
            base.OnHandleCreated(e);

            // Register for our message
            // pump to tell us when any
            // application is activated.
            PopupManager.Shared.AppActiveChanged +=
                Shared_AppActiveChanged;
        }

        /// <summary>
        /// Called when our control is destroyed.  This happens in
        /// normal operation and of course the main app window (at
        /// least) is destroyed when the application exits.
        /// </summary>
        /// <param name="e">Event arguments for this
        /// event.</param>
        protected override void 
            OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);

            // Don't need notification
            // about app activation
            // anymore.
            PopupManager.Shared.
                AppActiveChanged -=  
                    Shared_AppActiveChanged;
        }

        /// <summary>
        /// Triggers when an app is activated.  This method is
        /// here in case we want to do something here but we don't
        /// right now.
        /// </summary>
        /// <param name="sender">The originator.
        /// </param>
        /// <param name="e">Parameters to the event.</param>
        private void Shared_AppActiveChanged(
            object sender,
            EventArgs e)
        {
            bool active = PopupManager.Shared.AppActive;
        }
        #endregion

        #region Custom Methods

        /// <summary>
        /// Value of the control in the form of a nullable DateTime.
        /// </summary>
        public new Nullable<System.DateTime> Value
        {
            get
            {
                // While the control is null, base.Value still holds the last real date but is not
                // reported.
                if (bIsNull)
                    return null;
                else
                    return base.Value;
            }
            set
            {
                // Counts nesting so that the OnValueChanged calls raised by changing Format,
                // CustomFormat or base.Value inside this setter do not switch the null display
                // back off.
                ++ignoreChange;
                try
                {
                    // DateTime.MinValue is treated the same as null, so a caller can never set
                    // MinValue as a real date.
                    if (value == null || 
                        value.Value == DateTime.MinValue)
                    {
                        // Save the formats only on the first switch to null; a second null
                        // assignment would otherwise save the single-space custom format and lose
                        // the real one.
                        if (!bIsNull)
                        {
                            // have to save format before
                            // we change to custom format
                            oldFormat = this.Format;
                            oldCustomFormat = 
                                this.CustomFormat;
                            bIsNull = true;
                        }
                        this.Format =
                            DateTimePickerFormat.Custom;

                        // space means empty
                        this.CustomFormat = " ";

                        // force display to update
                        // in case no OnValueChanged
                        OnValueChanged(EventArgs.Empty);
                    }
                    else
                    {
                        // real value
                        if (bIsNull)
                        {
                            // restore formatting 
                            // previous to null value
                            this.Format = oldFormat;
                            this.CustomFormat = 
                                oldCustomFormat;
                            bIsNull = false;
                        }
                        // Assigned after the formats are restored so the new date is shown with
                        // the real format.
                        base.Value = value.Value;
                    }
                }
                finally
                {
                    // In finally so an exception from base.Value cannot leave the counter raised
                    // and block later clearing of the null state.
                    --ignoreChange;
                }
            }
        }

        /// <summary>
        /// Force dates back on if the user clicks on control without
        /// changing values.
        /// </summary>
        /// <param name="eventargs">The click event arguments
        /// </param>
        protected override void 
            OnCloseUp(EventArgs eventargs)
        {
            // A close-up with no mouse button down means the drop-down was dismissed without
            // dragging; the current date is then shown again even if the user picked the same
            // date, which raises no value change.
            if (MouseButtons == MouseButtons.None &&
                bIsNull)
            {
                this.Format = oldFormat;
                this.CustomFormat =
                    oldCustomFormat;
                bIsNull = false;
            }
            
            base.OnCloseUp(eventargs);
        }

        /// <summary>
        /// Allow user to delete a value with delete/backspace.
        /// </summary>
        /// <param name="e">Keyboard event arguments</param>
        protected override void 
            OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete ||
                e.KeyCode == Keys.Back)
            {
                // Goes through the Value setter so the formats are saved and the blank custom
                // format is applied.
                this.Value = null;
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }
        
        /// <summary>
        /// Force dates on if the user clicks on a date without changing
        /// select date since it would still be shown as a space on
        /// the GUI.
        /// </summary>
        /// <param name="eventargs">Date event arguments
        /// </param>
        protected override void 
            OnValueChanged(EventArgs eventargs)
        {
            // Only a change that did not come from the Value setter, such as the user picking a
            // date, ends the null state.
            if (ignoreChange == 0 && bIsNull)
            {
                this.Format = oldFormat;
                this.CustomFormat = oldCustomFormat;
                bIsNull = false;
            }

            base.OnValueChanged(eventargs);
        }
        #endregion
    }
}
