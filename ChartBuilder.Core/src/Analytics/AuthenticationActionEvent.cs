/*
 * Analytics event sent as "AuthenticationAction" with one property, Action, holding the name of
 * the authentication action passed to the constructor.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Analytics
{
  public class AuthenticationActionEvent : ChartBuilderEvent
  {
    public AuthenticationActionEvent(AuthenticationAction action)
    {
      Action = action;
    }

    public override string ID => "AuthenticationAction";

    public AuthenticationAction Action { get; }

    public override Dictionary<string, string> Properties()
    {
      return new Dictionary<string, string>()
      {
        { "Action", Action.ToString() }
      };
    }
  }
}
