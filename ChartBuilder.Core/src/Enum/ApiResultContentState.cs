/*
 * Marks whether an API result carried content or came back empty.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum ApiResultContentState
    {
        Ok,
        NoContent
    }
}
