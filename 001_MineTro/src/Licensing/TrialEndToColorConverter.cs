/*
 * Turns a trial end DateTime into a SolidColorBrush. The brush is red when 5 or fewer days remain,
 * including dates already past; yellow up to 10 days; yellow-green up to 15 days; and a custom
 * green otherwise. Example: 7.5 days left gives yellow. Input that is not a DateTime also gives
 * the green brush. ConvertBack always throws, so the converter works one way only.
 */
namespace MineTro.Licensing
{
	/// <summary>
	/// Converts a trial end date into a brush that signals how close the trial is to ending.
	/// </summary>
	internal class TrialEndToColorConverter : System.Windows.Data.IValueConverter
	{
		#region Members


		#endregion

		#region Construction
		#endregion

		#region Public
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			System.Windows.Media.Color green = System.Windows.Media.Color.FromArgb(255, 1, 211, 40);
			if (value is System.DateTime)
			{
				System.DateTime date = (System.DateTime)value;
				double totalDays = date.Subtract(System.DateTime.Now).TotalDays;
				if (totalDays <= 5)
					green = System.Windows.Media.Colors.Red;
				else if (totalDays <= 10)
					green = System.Windows.Media.Colors.Yellow;
				else if (totalDays <= 15)
					green = System.Windows.Media.Colors.YellowGreen;
			}
			return new System.Windows.Media.SolidColorBrush(green);
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotSupportedException();
		}
		#endregion
	}
}
