/*
 * Reports a failed API call, pairing the endpoint string with its ApiResultDTO.
 */
using ChartBuilder.Core.API.DTO;

namespace ChartBuilder.Core.Messages
{
    public class ApiServiceCallFailedMessage
    {
        public ApiServiceCallFailedMessage(string apiEndpoint, ApiResultDTO apiResult)
        {
            ApiEndpoint = apiEndpoint;
            Result = apiResult;
        }

        public ApiResultDTO Result { get; }
        public string ApiEndpoint { get; }
    }
}
