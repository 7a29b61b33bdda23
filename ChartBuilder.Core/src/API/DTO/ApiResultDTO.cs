using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.API.DTO
{
    public class ApiResultDTO
    {
        public ApiResultDTO()
        {
        }

        public ApiResultType Type { get; set; }
        public ApiErrorCode ErrorCode { get; set; }
        public string Message { get; set; }
        public string MessageTitle { get; set; }
        public string Button { get; set; }
        public string Url { get; set; }
        public ApiResultContentState ContentState { get; set; }
    }
}
