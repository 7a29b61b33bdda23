/*
 * Analytics event sent under the ID "PurchaseSubscription" rather than the class name. It carries
 * the subscription type, the user ID as given, and whether the purchase came through a website
 * link, which defaults to false.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Analytics
{
  public class SubscriptionPurchaseEvent : ChartBuilderEvent
  {
    public SubscriptionPurchaseEvent(Enum.ChartBuilderSubscriptionType subscriptionType, string userID, bool websiteLink = false)
    {
      SubscriptionType = subscriptionType;
      UserID = userID;
      WebsiteLink = websiteLink;
    }

    public override string ID => "PurchaseSubscription";

    public Enum.ChartBuilderSubscriptionType SubscriptionType { get; }
    public string UserID { get; }
    public bool WebsiteLink { get; }

    public override Dictionary<string, string> Properties()
    {
      return new Dictionary<string, string>()
      {
        { "SubscriptionType", SubscriptionType.ToString() },
        { "UserID", UserID },
        { "WebsiteLink", WebsiteLink.ToString() }
      };
    }
  }
}
