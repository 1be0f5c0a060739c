/*
 * Delegate type for a callback that takes no arguments and returns nothing.
 */
namespace PowerGui.Utils
{
	public delegate void UIMessage();
}
