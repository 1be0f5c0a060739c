namespace PowerGui.Text
{
	/// <summary>
	/// A <see cref="TextView"/> with a rapid-fire mode that its host reads, where entering text
	/// goes on quickly from one item to the next.
	/// </summary>
	public class TextViewEx : TextView
	{
		bool rapidFire;

		public bool RapidFire
		{
			get { return rapidFire; }
			set { rapidFire = value; }
		}
	}
}
