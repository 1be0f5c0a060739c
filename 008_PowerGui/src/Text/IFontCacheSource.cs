namespace PowerGui.Text
{
	/// <summary>
	/// Represents a provider of a font cache.
	/// </summary>
	public interface IFontCacheSource
	{
		/// <summary>
		/// The cache handed out here is owned by the provider and shared by the text that measures
		/// against it.
		/// </summary>
		FontCache FontCache { get; }
	}
}
