/*
 * Outcome of a WebSocket connect attempt, with Failed as the zero default.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum WebSocketConnectionResult
    {
        Failed,
        Success,
        AlreadyConnecting,
        AlreadyOpen,
        PermissionDenied
    }
}
