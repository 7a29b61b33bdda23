/*
 * Request type with no fields, so Newtonsoft serializes it to an empty JSON object.
 */
namespace ChartBuilder.Core.API.DTO
{
    public class SubscriptionInfoRequestDTO
    {
        public SubscriptionInfoRequestDTO()
        {
        }
    }
}
