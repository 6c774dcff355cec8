/*
 * Supplies HTTP pieces that never use a proxy: a proxy object that sends every destination
 * directly, and a factory for clients with proxying turned off.
 */
using System;
using System.Net;
using System.Net.Http;

namespace OpenSteam.Services;

// Shared egress policy: this traffic never goes through a proxy.

internal static class DirectHttp
{
    /// <summary>
    /// One shared instance whose GetProxy returns null and whose IsBypassed returns true for any
    /// URI.
    /// </summary>
    public static IWebProxy NoProxy { get; } = new BypassProxy();

    /// <summary>
    /// Each call makes a new handler and client; the client owns and disposes the handler, and
    /// responses are decompressed for every supported encoding.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "Reliability",
        "CA2000:Dispose objects before losing scope",
        Justification = "Ownership transfers to HttpClient with disposeHandler: true.")]
    public static HttpClient Create(TimeSpan timeout) => new(new SocketsHttpHandler
    {
        UseProxy = false,
        AutomaticDecompression = DecompressionMethods.All
    })
    {
        Timeout = timeout,
    };

    /// <summary>Proxy that always resolves destinations directly.</summary>
    private sealed class BypassProxy : IWebProxy
    {
        public ICredentials? Credentials { get; set; }

        public Uri? GetProxy(Uri destination) => null;

        public bool IsBypassed(Uri host) => true;
    }
}
