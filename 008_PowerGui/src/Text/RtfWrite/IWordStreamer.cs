/*
 * Internal contract for objects that write their content into a stream the caller supplies.
 */
namespace PowerGui.Text.RtfWrite
{
	internal interface IWordStreamer
	{
		void RenderToStream(System.IO.Stream ms);
	}
}
