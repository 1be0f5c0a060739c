/*
 * A text box that holds an optional decimal Value and keeps its text numeric. Typing is filtered
 * so the text always stays a number or a partial number. The text becomes Value on Enter, on
 * validation or on focus loss, but only when it already sits inside the limits after rounding. Up
 * and Down arrows and the mouse wheel step Value by one. While focused and editable the box shows
 * plain digits at Precision decimals; otherwise it shows UnfocusedFormat, or UnfocusedNullString
 * when Value is null.
 */
using System;
using System.Windows.Forms;

namespace PowerGui.Controls {
    public class NumTextBox : TextBox {
		#region Constructor
		public NumTextBox() {
			CausesValidation = true;
			TextAlign = HorizontalAlignment.Right;

			Text = "";
		}
		#endregion
		#region UI
		protected override void OnReadOnlyChanged(EventArgs e) {
			base.OnReadOnlyChanged(e);
			ReformatText();
		}
		/// <summary>
		/// Returning false for Up and Down sends them to ProcessDialogKey, where they step the
		/// value instead of moving the caret.
		/// </summary>
		protected override bool IsInputKey(Keys keyData) {
			switch(keyData) {
				case Keys.Up:
				case Keys.Down:
					return false;
				default:
					return base.IsInputKey(keyData);
			}
		}
		protected override bool ProcessDialogKey(Keys keyData) {
			if(ReadOnly) return base.ProcessDialogKey (keyData);
			switch(keyData) {
				case Keys.Up:
					// Steps by one and then constrains. With Maximum 100, Value 100 becomes 101
					// and is clamped back to 100; a null Value stays null.
					Value = ConstrainNumber(Value + 1);
					return true;
				case Keys.Down:
					Value = ConstrainNumber(Value - 1);
					return true;
				case Keys.Escape:
					// If a parent consumes Escape nothing else happens; otherwise the text is
					// redrawn from the stored Value, discarding edits.
					if(base.ProcessDialogKey (keyData)) return true;
					ReformatText();
					return false;
				case Keys.Enter:
					// The text counts as valid only if rounding and clamping leave it unchanged.
					// With Maximum 100, "150" constrains to 100 and fails; with Precision 0, "1.5"
					// rounds up to 2 and fails.
					bool isOK = IsNumber(Text);
					if(isOK) {
						decimal? newValue = ToNumber(Text);
						isOK = newValue == ConstrainNumber(newValue);
					}
					if(!isOK) {
						System.ComponentModel.CancelEventArgs e2 = new System.ComponentModel.CancelEventArgs();
						// Cancel is preset so OnNotValidating beeps; an override that clears it
						// makes the text revert instead.
						e2.Cancel = true;
						OnNotValidating(e2);
						if(!e2.Cancel) {
							ReformatText();
						}
					} else {
						Value = ToNumber(Text);
					}
					return false;
				default:
					return base.ProcessDialogKey(keyData);
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e) {
			base.OnKeyPress(e);
			switch(e.KeyChar) {
				case '-':
				case '.':
				case '0':
				case '1':
				case '2':
				case '3':
				case '4':
				case '5':
				case '6':
				case '7':
				case '8':
				case '9':
					// Builds the text as it would look with the selection replaced by the typed
					// character. For example, typing '-' with the caret at 0 in "12" tests "-12".
					string s = Text.Substring(0, SelectionStart)
						+ e.KeyChar
						+ Text.Substring(SelectionStart + SelectionLength);
					if(!IsNumber(s)) {
						e.Handled = true;
					}
					break;
				// Backspace passes through unchecked, even if the result is not numeric.
				case (char)8: //Backspace
					break;
				default:
					// Every other character is swallowed.
					e.Handled = true;
					break;
			}
		}

		#region validation
		/// <summary>
		/// Cancelling Validating keeps focus in the box until the text fits the limits.
		/// </summary>
		protected override void OnValidating(System.ComponentModel.CancelEventArgs e) {
			base.OnValidating(e);
			if (!TryUpdateValueFromText()) {
				e.Cancel = true;
				OnNotValidating(e);
			}
		}
		protected virtual void OnNotValidating(System.ComponentModel.CancelEventArgs e) {
			if(e.Cancel) {
				System.Media.SystemSounds.Beep.Play();
				ToolTip tt = new ToolTip();
				// Shows the parsed text for two seconds; unparseable text shows as null or
				// DefaultValue, as ToNumber returns.
				tt.Show(string.Format(Properties.Resources.NumXisOutOfRangeAB, ToNumber(Text), Minimum, Maximum), this, 2000);
			}
		}

		protected override void OnLostFocus(EventArgs e) {
			base.OnLostFocus(e);
			// Invalid text is left in place so it can be corrected; only committed text is
			// reformatted.
			if(TryUpdateValueFromText()) {
				ReformatText();
			}
		}
		protected override void OnGotFocus(EventArgs e) {
			base.OnGotFocus(e);
			ReformatText();
		}
		#endregion

		protected override void OnMouseWheel(MouseEventArgs e) {
			if(!ReadOnly) {
				// Only the sign of Delta counts, so each wheel event moves by exactly one.
				int change = e.Delta < 0 ? -1 : 1;
				Value = ConstrainNumber(Value + change);
			}
			base.OnMouseWheel(e);
		}
		#endregion
		#region Text parsing logic
		protected bool TryUpdateValueFromText() {
			// Read-only boxes always pass and Value is untouched. Otherwise Value changes only
			// when the text is numeric and already constrained.
			if(ReadOnly) return true;
			if(IsNumber(Text)) {
				decimal? newValue = ToNumber(Text);
				decimal? constrainedValue = ConstrainNumber(newValue);
				if(newValue != constrainedValue) {
					return false;
				}
				Value = newValue;
			} else {
				return false;
			}
			return true;
		}
		protected void ReformatText() {
			// Editing format applies only when focused and editable; writing base.Text bypasses
			// any Text override.
			if(Focused && !ReadOnly) {
				base.Text = ToString(_value);
			} else {
				base.Text = GetUnfocusedStringValue();
			}
		}
		public virtual string ToString(decimal? value) {
			if(value != null) {
				decimal v = value.Value;
				// Precision 2 gives "{0:0.00}", so 3.5 prints as "3.50". Zero or negative
				// precision prints no fractional digits.
				string format = "{0:0." + (precision > 0 ? new string('0', precision) : "") + "}";
				return string.Format(format, v);
			}
			return "";
		}

		public string GetUnfocusedStringValue() {
			decimal? v = Value;
			if(v == null) {
				return UnfocusedNullString;
			}
			return string.Format(UnfocusedFormat, ToString(v));
		}
		public decimal? ToNumber(string value) {
			// Parses with NumberStyles.Any under the current culture and does not constrain.
			// Empty, unparseable or overflowing text yields null when AcceptNull is set, else
			// DefaultValue.
			if(value != null && value != "") {
				try {
					return decimal.Parse(value, System.Globalization.NumberStyles.Any);
				} catch(FormatException) {
				} catch(OverflowException) {}
			}
			if(AcceptNull) return null;
			return DefaultValue;
		}

		private bool IsNumber(string s) {
			// Accepts partial input: "-" and "." alone pass, as does empty text. The remainder
			// must parse as non-negative, so "--5" becomes "-5" and fails.
			if(s.StartsWith("-")) s = s.Substring(1);
			if(s.StartsWith(".")) s = "0" + s;
			if(s.Length == 0) return true;
			decimal d;
			return decimal.TryParse(s, System.Globalization.NumberStyles.Any, null, out d) && d >= 0;
		}

		public decimal? ConstrainNumber(decimal? value) {
			if(value != null) {
				decimal val = value.Value;
				// Rounds up to Precision, then clamps. With precision 2, 1.234 becomes 123.4, then
				// 124, then 1.24. With precision -1, 123 becomes 12.3, then 13, then 130. Ceiling
				// moves negatives toward zero, so -1.234 becomes -1.23.
				if(precision > 0) {
					int multBy = (int)Math.Pow(10, precision);
					val *= multBy;
					val = Math.Ceiling(val);
					val /= multBy;
				} else if(precision < 0) {
					int divBy = (int)Math.Pow(10, -precision);
					val /= divBy;
					val = Math.Ceiling(val);
					val *= divBy;
				}
				if(val < min) val = min;
				if(val > max) val = max;
				return val;
			}
			if(acceptNull) return null;
			return DefaultValue;
		}
		#endregion
        #region Properties

        #region value event
		public event EventHandler ValueChanged;
		protected virtual void OnValueChanged() {
			if(ValueChanged != null) ValueChanged(this, EventArgs.Empty);
		}
        #endregion

		[System.ComponentModel.Category("Value")]
		public virtual decimal? Value {
			get {
				return _value;
			}
			set {
				// Assigning the current value returns early, with no text rewrite and no
				// ValueChanged. The setter itself never constrains.
				if(_value == value) return;
				_value = value;
				if(Focused) {
					base.Text = ToString(_value);
				} else {
					base.Text = GetUnfocusedStringValue();
				}
				OnValueChanged();
			}
		}

		[System.ComponentModel.Category("Value")]
		public virtual decimal Minimum {
			get { return min; }
			set {
				if(min == value) return;
				min = value;
				// Dragging max and DefaultValue up keeps min ≤ max. For example, with Value 50,
				// setting Minimum to 120 moves max and Value to 120.
				if(max < min) max = min;
				if(defaultValue < min) defaultValue = min;
				Value = ConstrainNumber(Value);
			}
		}

		[System.ComponentModel.Category("Value")]
		public virtual decimal Maximum {
			get { return max; }
			set {
				if(max == value) return;
				max = value;
				// Mirrors Minimum: min and DefaultValue follow a lowered max.
				if(min > max) min = max;
				if(defaultValue > max) defaultValue = max;
				Value = ConstrainNumber(Value);
			}
		}

		[System.ComponentModel.Category("Value")]
		public virtual int Precision {
			get { return precision; }
			set {
				if(precision == value) return;
				precision = value;
				Value = ConstrainNumber(Value);
				// Reformats explicitly because the format changes even when the re-rounded Value
				// is equal and the setter returns early.
				ReformatText();
			}
		}

        private bool acceptNull = true;
		[System.ComponentModel.Category("Value")]
		public virtual bool AcceptNull {
			get { return acceptNull; }
			set {
				if(acceptNull == value) return;
				acceptNull = value;
				// Turning this off replaces a null Value with DefaultValue.
				Value = ConstrainNumber(Value);
			}
		}

		[System.ComponentModel.Category("Value")]
		public virtual decimal DefaultValue {
			get { return defaultValue; }
			set {
				// Clamped into the current range; later Minimum or Maximum changes keep dragging
				// it inside.
				if(value < min) value = min;
				if(value > max) value = max;
				defaultValue = value;
			}
		}
		#region "Unfocused" Display settings

		private string unfocusedFormat = "{0}";
		/// <summary>
		/// format for value textbox is unfocused (use normal format when focused)
		/// </summary>
		[System.ComponentModel.DefaultValue("{0}")]
		public virtual string UnfocusedFormat {
			get { return unfocusedFormat; }
			set {
				// Null resets to the default. Text is redrawn only when unfocused, since focused
				// text uses the editing format.
				if(value == null) value = "{0}";
				if(unfocusedFormat == value) return;
				unfocusedFormat= value;
				if (!Focused) {
					ReformatText();
				}
			}
		}

		private string unfocusedNullString = "";
		/// <summary>
		/// Text to display instead of UnfocusedFormat when the value is null
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public virtual string UnfocusedNullString {
			get { return unfocusedNullString; }
			set {
				if(value == null) value = "";
				if(unfocusedNullString == value) return;
				unfocusedNullString = value;
				if (!Focused) {
					ReformatText();
				}
			}
		}
		#endregion
		#endregion
		#region Class members
		/// <summary>
		/// Starts with Value null, range 0 to 100, DefaultValue 0 and Precision 0.
		/// </summary>
		System.Nullable<decimal> _value;
		decimal min, max = 100, defaultValue;
		int precision;
		#endregion
	}
}
