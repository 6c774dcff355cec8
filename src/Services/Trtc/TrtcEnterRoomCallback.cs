/*
 * Turns the SDK's enter and exit room events into completions of tasks that callers assign and
 * then await; the TrySet calls mean only the first outcome counts, so an error that arrives after
 * entry leaves the enter task as it was.
 */
using System;
using System.Threading.Tasks;

namespace OpenSteam.Services.Trtc
{
    internal sealed class TrtcEnterRoomCallback : TrtcCloudCallbackNoOp
    {
        public TaskCompletionSource<int>? EnterRoomTcs { get; set; }
        public TaskCompletionSource<int>? ExitRoomTcs { get; set; }

        public override void onEnterRoom(int result)
        {
            EnterRoomTcs?.TrySetResult(result);
        }

        public override void onExitRoom(int reason)
        {
            ExitRoomTcs?.TrySetResult(reason);
        }

        /// <summary>
        /// Errors fault only the enter task; a pending exit task keeps waiting for onExitRoom.
        /// </summary>
        public override void onError(trtc.TXLiteAVError errCode, string errMsg, nint arg)
        {
            EnterRoomTcs?.TrySetException(
                new InvalidOperationException($"TRTC 错误 {(int)errCode}: {errMsg}"));
        }
    }
}
