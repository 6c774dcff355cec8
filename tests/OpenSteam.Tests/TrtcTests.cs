/*
 * Checks that the encode profile follows the video quality setting and that the publisher factory
 * falls back to the stub publisher when the native TRTC SDK cannot be loaded.
 */
using OpenSteam.Services;
using OpenSteam.Services.Trtc;
using trtc;
using Xunit;

namespace OpenSteam.Tests;

public class TrtcTests
{
    /// <summary>
    /// Matching ignores case, and null, empty and unknown values all fall back to Hd.
    /// </summary>
    [Theory]
    [InlineData("Uhd", "Uhd")]
    [InlineData("uhd", "Uhd")]
    [InlineData("Hd", "Hd")]
    [InlineData(null, "Hd")]
    [InlineData("", "Hd")]
    [InlineData("Ultra", "Hd")]
    public void EncodeProfile_IsChosenFromVideoQualitySetting(string? quality, string expectedKey)
    {
        var profile = TrtcEncodeProfiles.Resolve(quality);

        Assert.Equal(expectedKey, profile.Key);
        // Only Uhd maps to 1920×1080; every other profile maps to 1280×720.
        Assert.Equal(
            expectedKey == "Uhd"
                ? TRTCVideoResolution.TRTCVideoResolution_1920_1080
                : TRTCVideoResolution.TRTCVideoResolution_1280_720,
            TrtcEncodeProfiles.ToResolution(profile));
    }

    [Fact]
    public async Task Factory_WithoutNativeSdk_TakesStubPublisher()
    {
        // No liteav.dll beside the test assembly, so the native loader reports the SDK missing.
        Assert.False(TrtcNativeLoader.IsAvailable);

        // The factory chooses by TrtcNativeLoader.IsAvailable, so here it must return the stub.
        var publisher = TrtcRoomPublisherFactory.Create();

        Assert.IsType<TrtcRoomPublisherStub>(publisher);
        Assert.False(publisher.IsSdkPresent);
        await publisher.DisposeAsync();
    }
}
