/*
 * Error codes from API calls, where Undefined is zero and so the default.
 */
using System;
namespace ChartBuilder.Core.Enum
{
    public enum ApiErrorCode
    {
        Undefined = 0,
        MissingRequiredField = 1,
        InvalidHash = 2,
        SetlistNotFound = 3
    }
}
