/*
 * API call outcomes: authentication and access states use 0 to 7, while server and request
 * failures use 76 to 79.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum ApiResultType
    {
        NotAuthenticated = 0,
        Authenticated = 1,
        OrganizationSelectionRequired = 2,
        ValidationError = 3,
        Unauthorized = 4,
        DeviceLimitError = 5,
        NoDralalioOrChartPro = 6,
        NoChartBuilder = 7,
        ServerError = 76,
        FatalError = 77,
        RequestLimitExceeded = 78,
        FailedToExecuteRequest = 79
    }
}
