/*
 * Event kinds delivered through IMediaEventStreamCallback.OnEvent; Sample is value 0.
 */
namespace jalderia.multimedia.foundation.core
{
	public enum tMediaStreamEvents : uint
	{
		Sample

	}
}
