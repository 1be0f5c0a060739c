namespace MineTro.Licensing
{
	/// <summary>
	/// Converts a trial end date into the percentage of the trial period that has been used.
	/// </summary>
	internal class TrialEndToPercentageConverter : System.Windows.Data.IValueConverter
	{
		#region Members


		#endregion

		#region Construction
		#endregion

		#region Public
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is System.DateTime)
			{
				System.DateTime date = (System.DateTime)value;
				double totalDays = date.Subtract(System.DateTime.Now).TotalDays;
				// 30 days counts as the full trial: 15 days left gives 50, 0 gives 100; more than
				// 30 days left gives 0 and a past end gives 100.
				return System.Math.Max(0, System.Math.Min(100, 100 - ((totalDays / 30) * (100))));
			}
			// Input that is not a date reports the trial as fully used.
			return 100;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotSupportedException();
		}
		#endregion
	}
}
