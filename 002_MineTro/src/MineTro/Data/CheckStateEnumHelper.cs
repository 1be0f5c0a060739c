using System.Windows.Forms;

namespace MineTro.Data
{
    /// <summary>
    /// Helper class for converting to and from CheckStates and values .
    /// </summary>
    public static class CheckStateEnumHelper
    {
        /// <summary>
        /// Converts to CheckState from its value.
        /// </summary>
        /// <param name="value">The value.</param>
        public static CheckState FromValue(int value)
        {
            // -1, 1 and 0 map to Indeterminate, Checked and Unchecked. Any other value also reads
            // as Unchecked, so only those three round-trip.
            switch (value)
            {
                case -1:
                    return CheckState.Indeterminate;
                case 1:
                    return CheckState.Checked;
                case 0:
                default:
                    return CheckState.Unchecked;
            }
        }

        /// <summary>
        /// Converts from checkstate to its value.
        /// </summary>
        /// <param name="state">The state.</param>
        public static int ToValue(CheckState state)
        {
            // Inverse of FromValue. Any state other than Checked or Indeterminate gives 0.
            switch(state)
            {
                case CheckState.Checked:
                    return 1;
                case CheckState.Indeterminate:
                    return -1;
                case CheckState.Unchecked:
                default:
                    return 0;
            }
        }
    }
}
