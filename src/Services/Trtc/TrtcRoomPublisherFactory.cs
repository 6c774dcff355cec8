/*
 * Returns the native publisher when the SDK loads and the no-op stub otherwise.
 */
namespace OpenSteam.Services.Trtc;

internal static class TrtcRoomPublisherFactory
{
    public static ITrtcRoomPublisher Create()
    {
        if (TrtcNativeRoomPublisher.TryCreate(out var publisher))
            return publisher;

        return new TrtcRoomPublisherStub();
    }
}
