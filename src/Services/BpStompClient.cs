/*
 * Keeps a live subscription to a match's BP state over STOMP on a WebSocket, and raises each state
 * the server pushes. Start resolves the socket URL and runs a background loop; each pass of that
 * loop is one session that sends CONNECT, subscribes once CONNECTED arrives, and turns MESSAGE
 * bodies into MatchBpState values for StateReceived. A failed or ended session is retried after
 * three seconds until Stop cancels the loop. The current socket is held in _socket so Stop can
 * abort a pending read, and _connected drives ConnectionChanged, which fires only when the value
 * changes.
 */
using System.Buffers;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using OpenSteam.Models;

namespace OpenSteam.Services;

/// <summary>
/// 简化 STOMP over WebSocket 客户端（专供 BP Overlay 订阅 /topic/bp.{matchId}）。
/// 启动（CONNECT+SUBSCRIBE）→ 收到 MESSAGE.body 反序列化为 MatchBpState 推送事件。
/// 连接地址为 ws://{apiBaseUrl}/ws，携带 Bearer portal token。
/// </summary>
internal sealed class BpStompClient : IAsyncDisposable
{
    /// <summary>
    /// Lock used by Stop to take and clear the loop token source and task in one step, so a second
    /// Stop finds nothing left to cancel.
    /// </summary>
    private readonly object _gate = new();
    private CancellationTokenSource? _loopCts;
    private Task? _loopTask;
    /// <summary>
    /// Socket of the running session; Stop aborts it, and the session clears it only while it still
    /// points at that same socket.
    /// </summary>
    private ClientWebSocket? _socket;
    private string _wsUrl = "";
    private string _token = "";
    private long _matchId;
    /// <summary>
    /// Incremented on every CONNECTED, so subscription ids run "sub-1", "sub-2" and so on across
    /// reconnects.
    /// </summary>
    private int _subId;
    /// <summary>
    /// Written by the background loop and read through IsConnected from other threads.
    /// </summary>
    private volatile bool _connected;

    /// <summary>是否当前已 CONNECTED 并订阅成功（用于轮询降级）。</summary>
    public bool IsConnected => _connected;

    /// <summary>连接成功/断开时触发。</summary>
    public event Action<bool>? ConnectionChanged;

    /// <summary>收到 BP 状态推送。</summary>
    public event Action<MatchBpState>? StateReceived;

    /// <summary>http://host:port → ws://host:port/ws；https → wss。</summary>
    public static string ResolveWsUrl(string apiBaseUrl)
    {
        var b = (apiBaseUrl ?? "").Trim().TrimEnd('/');
        if (string.IsNullOrWhiteSpace(b)) return "ws://localhost:8080/ws";
        if (b.StartsWith("ws://", StringComparison.OrdinalIgnoreCase) || b.StartsWith("wss://", StringComparison.OrdinalIgnoreCase))
            return b.EndsWith("/ws", StringComparison.OrdinalIgnoreCase) ? b : b + "/ws";
        if (b.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            return "wss://" + b["https://".Length..] + "/ws";
        if (b.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            return "ws://" + b["http://".Length..] + "/ws";

        return "ws://" + b + "/ws";
    }

    /// <summary>开始后台连接（自动重连）。</summary>
    public void Start(string apiBaseUrl, long matchId, string portalToken)
    {
        // The previous loop is cancelled before the fields it reads on each connect are
        // overwritten.
        Stop();
        _matchId = matchId;
        _wsUrl = ResolveWsUrl(apiBaseUrl);
        _token = portalToken?.Trim() ?? "";
        _loopCts = new CancellationTokenSource();
        _loopTask = Task.Run(() => RunLoopAsync(_loopCts.Token));
    }

    /// <summary>
    /// 停止 WS：取消后台循环、中止当前 socket，并最多等待 2 秒让循环结束。
    /// </summary>
    public void Stop()
    {
        CancellationTokenSource? cts;
        Task? task;
        lock (_gate)
        {
            cts = _loopCts;
            task = _loopTask;
            _loopCts = null;
            _loopTask = null;
        }

        try { cts?.Cancel(); } catch { }
        // Aborting makes a pending receive or send fail at once instead of waiting for the
        // cancellation to be noticed.
        try { _socket?.Abort(); } catch { }
        // The wait is capped at two seconds and its exceptions are ignored, so the loop may still
        // be finishing after Stop returns.
        try { task?.Wait(TimeSpan.FromSeconds(2)); } catch { }
        cts?.Dispose();
        SetConnected(false);
    }

    public async ValueTask DisposeAsync()
    {
        Stop();
        await Task.CompletedTask;
    }

    private async Task RunLoopAsync(CancellationToken ct)
    {
        // Each pass is one full session; a session that throws or ends normally leads to a
        // reconnect.
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await ConnectAndPumpAsync(ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                AppLog.Warn("BP STOMP 连接异常：" + ex.Message);
            }

            SetConnected(false);
            if (ct.IsCancellationRequested) break;
            // Reconnect attempts are spaced by a 3000 ms delay, which cancellation cuts short.
            try { await Task.Delay(3000, ct); } catch (OperationCanceledException) { break; }
        }

        SetConnected(false);
    }

    private async Task ConnectAndPumpAsync(CancellationToken ct)
    {
        using var socket = new ClientWebSocket();
        // 直连，不走系统代理。
        socket.Options.Proxy = DirectHttp.NoProxy;
        _socket = socket;

        AppLog.Info($"BP STOMP 连接 {_wsUrl}（match={_matchId}）");
        await socket.ConnectAsync(new Uri(_wsUrl), ct);

        var connectFrame = new Dictionary<string, string>
        {
            ["accept-version"] = "1.1,1.2",
            ["heart-beat"] = "10000,10000",
        };
        // The Bearer header is sent only when a token was given; the match id is always sent as
        // its own header.
        if (!string.IsNullOrWhiteSpace(_token)) connectFrame["Authorization"] = "Bearer " + _token;
        connectFrame["matchId"] = _matchId.ToString();

        await SendFrameAsync(socket, "CONNECT", connectFrame, null, ct);

        // This local is captured by the heartbeat closure, so a value set after CONNECTED changes
        // the interval of the running heartbeat loop.
        var outgoingHeartbeatMs = 10000;
        // Linked to the session token so heartbeats stop on Stop and also when this session ends
        // in the finally block.
        using var heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var heartbeatTask = Task.Run(
            () => HeartbeatLoopAsync(socket, () => outgoingHeartbeatMs, heartbeatCts.Token),
            heartbeatCts.Token);

        try
        {
            while (socket.State == WebSocketState.Open && !ct.IsCancellationRequested)
            {
                var frame = await ReadFrameAsync(socket, ct);
                // Null means a Close message arrived or the socket left the Open state.
                if (frame is null) break;
                if (frame.Length == 0 || frame == "\n" || frame == "\r\n") continue; // 心跳

                // Frames that cannot be parsed are skipped rather than ending the session.
                if (!TryParseFrame(frame, out var command, out var headers, out var body)) continue;

                if (string.Equals(command, "CONNECTED", StringComparison.OrdinalIgnoreCase))
                {
                    // The second number of the server's heart-beat header becomes the send
                    // interval; "0,5000" yields 5000 ms.
                    if (headers.TryGetValue("heart-beat", out var hbHeader) &&
                        TryParseServerHeartbeat(hbHeader, out var serverW))
                    {
                        outgoingHeartbeatMs = serverW;
                    }

                    // SUBSCRIBE is sent only after CONNECTED, and each session uses a new id.
                    _subId++;
                    var dest = "/topic/bp." + _matchId;
                    await SendFrameAsync(
                        socket,
                        "SUBSCRIBE",
                        new Dictionary<string, string>
                        {
                            ["id"] = "sub-" + _subId,
                            ["destination"] = dest,
                        },
                        null,
                        ct);

                    // IsConnected turns true only once the SUBSCRIBE frame has been sent.
                    SetConnected(true);
                    AppLog.Info("BP STOMP 已订阅 " + dest);
                }
                else if (string.Equals(command, "MESSAGE", StringComparison.OrdinalIgnoreCase))
                {
                    HandleMessageBody(body);
                }
                else if (string.Equals(command, "ERROR", StringComparison.OrdinalIgnoreCase))
                {
                    AppLog.Warn("BP STOMP ERROR：" + body);
                    // An ERROR frame ends this session, and the outer loop reconnects after its
                    // delay.
                    break;
                }
            }
        }
        finally
        {
            // Heartbeats are stopped and awaited before the close, so none is sent on a closing
            // socket.
            heartbeatCts.Cancel();
            try { await heartbeatTask; } catch { }
            if (socket.State == WebSocketState.Open)
            {
                // CancellationToken.None lets the close handshake be attempted even after the
                // session token was cancelled.
                try { await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None); } catch { }
            }

            // 只清自己持有的 socket；若已切到新实例则不要误清。
            if (ReferenceEquals(_socket, socket)) _socket = null;
        }
    }

    private void HandleMessageBody(string body)
    {
        // 推送包：{ event, data: MatchBpState }；直接 MatchBpState 也兼容。
        if (string.IsNullOrWhiteSpace(body)) return;

        try
        {
            // The envelope form is accepted when Data is present and Event is empty or "bp_state"
            // in any case.
            var envelope = JsonSerializer.Deserialize(body, PortalApiJsonContext.Default.MatchBpWsEnvelope);
            if (envelope?.Data is not null
                && (string.IsNullOrEmpty(envelope.Event)
                    || string.Equals(envelope.Event, "bp_state", StringComparison.OrdinalIgnoreCase)))
            {
                // Handlers run on the background loop's thread.
                StateReceived?.Invoke(envelope.Data);
                return;
            }

            // Fallback for a bare state body; a result with a blank Status is dropped.
            var state = JsonSerializer.Deserialize(body, PortalApiJsonContext.Default.MatchBpState);
            if (state != null && !string.IsNullOrWhiteSpace(state.Status))
                StateReceived?.Invoke(state);
        }
        catch (Exception ex)
        {
            // Bad JSON is logged and the session keeps reading.
            AppLog.Warn("BP STOMP 消息解析失败：" + ex.Message);
        }
    }

    private static async Task HeartbeatLoopAsync(ClientWebSocket socket, Func<int> intervalMs, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested && socket.State == WebSocketState.Open)
        {
            // The interval has a 3000 ms floor, so a requested 1000 ms still sends every 3000 ms.
            var delay = Math.Max(3000, intervalMs());
            try
            {
                await Task.Delay(delay, ct);
                if (socket.State == WebSocketState.Open)
                {
                    // A heartbeat is a single newline sent as its own text message.
                    await socket.SendAsync(
                        new ArraySegment<byte>(Encoding.UTF8.GetBytes("\n")),
                        WebSocketMessageType.Text,
                        true,
                        ct);
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch
            {
                // Any send failure ends heartbeats; the read loop notices the socket state on its
                // own.
                break;
            }
        }
    }

    private static bool TryParseServerHeartbeat(string header, out int clientWriteMs)
    {
        // Stays 10000 when the header is missing or invalid; the method then returns false and the
        // caller keeps its current value.
        clientWriteMs = 10000;
        var parts = header.Split(',');
        // A zero or negative second value is rejected, so "10000,0" returns false.
        if (parts.Length >= 2 && int.TryParse(parts[1].Trim(), out var serverWrite) && serverWrite > 0)
        {
            clientWriteMs = serverWrite;
            return true;
        }

        return false;
    }

    private void SetConnected(bool value)
    {
        // Events fire only on a change, and handler exceptions are swallowed so they cannot break
        // the loop.
        if (_connected == value) return;
        _connected = value;
        try { ConnectionChanged?.Invoke(value); } catch { }
    }

    private static async Task SendFrameAsync(
        ClientWebSocket socket,
        string command,
        Dictionary<string, string> headers,
        string? body,
        CancellationToken ct)
    {
        // Layout is the command line, one "key:value" line per header, a blank line, the optional
        // body and a NUL terminator; values are not escaped.
        var sb = new StringBuilder();
        sb.Append(command).Append('\n');
        foreach (var kv in headers)
        {
            sb.Append(kv.Key).Append(':').Append(kv.Value).Append('\n');
        }
        sb.Append('\n');
        if (!string.IsNullOrEmpty(body)) sb.Append(body);
        sb.Append('\0');

        var bytes = Encoding.UTF8.GetBytes(sb.ToString());
        await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, ct);
    }

    private static async Task<string?> ReadFrameAsync(ClientWebSocket socket, CancellationToken ct)
    {
        // A pooled 8192-byte buffer; longer messages are gathered across fragments in the
        // MemoryStream.
        var buffer = ArrayPool<byte>.Shared.Rent(8192);
        try
        {
            using var ms = new MemoryStream();
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(buffer.AsMemory(0, buffer.Length), ct);
                if (result.MessageType == WebSocketMessageType.Close) return null;

                ms.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    var all = ms.ToArray();
                    // Text is cut at the first NUL, so any bytes after the terminator in the same
                    // message are dropped.
                    var nul = Array.IndexOf(all, (byte)0);
                    if (nul >= 0)
                    {
                        // STOMP 帧以 \0 结尾。
                        return Encoding.UTF8.GetString(all, 0, nul);
                    }

                    // A message without a NUL, such as a lone newline heartbeat, is returned
                    // whole.
                    return Encoding.UTF8.GetString(all);
                }
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }

        return null;
    }

    private static bool TryParseFrame(
        string frame,
        out string command,
        out Dictionary<string, string> headers,
        out string body)
    {
        command = "";
        headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        body = "";

        // CRLF is normalized, and only the first blank line splits head from body, so blank lines
        // inside the body remain.
        var normalized = frame.Replace("\r\n", "\n");
        var split = normalized.Split(new[] { "\n\n" }, 2, StringSplitOptions.None);
        var head = split[0];
        body = split.Length > 1 ? split[1] : "";

        var lines = head.Split('\n');
        // A frame whose first line is blank, for example one starting with "\n", is rejected.
        if (lines.Length == 0 || string.IsNullOrWhiteSpace(lines[0])) return false;

        command = lines[0].Trim();
        for (var i = 1; i < lines.Length; i++)
        {
            var line = lines[i];
            var idx = line.IndexOf(':');
            // Lines with no colon, or with the colon first, are ignored.
            if (idx <= 0) continue;

            var key = line[..idx].Trim();
            var val = line[(idx + 1)..].Trim();
            // Keys compare without case, and a later duplicate overwrites an earlier one.
            headers[key] = val;
        }

        return true;
    }
}
