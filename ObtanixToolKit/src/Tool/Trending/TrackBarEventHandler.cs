/*
 * Handler signature for track-bar scroll events, taking a sender and event arguments.
 */
namespace Obtanix.ToolKit.Tool.Trending
{
	public delegate void TrackBarEventHandler(object sender, TrackBarScrollEventArgs e);
}
