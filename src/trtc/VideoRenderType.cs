/*
 * Three render choices; default(VideoRenderType) is None, the first member.
 */
namespace trtc
{
    public enum VideoRenderType
    {
        None,
        RawImage,
        Renderer,
    }
}
