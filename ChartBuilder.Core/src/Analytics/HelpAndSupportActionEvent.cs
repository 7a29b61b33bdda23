/*
 * Analytics event sent as "HelpAndSupportAction" with the action, issue type and logged-in flag as
 * strings. IsLoggedIn is private, so only Properties reads it. IssueType can be changed after
 * construction and is read when the event is sent.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Analytics
{
  public class HelpAndSupportActionEvent : ChartBuilderEvent
  {
    #region Constructors

    public HelpAndSupportActionEvent(HelpAndSupportAction action, Enum.HelpAndSupportIssue issueType, bool isLoggedIn)
    {
      this.Action = action;
      this.IssueType = issueType;
      this.IsLoggedIn = isLoggedIn;
    }

    #endregion
    #region Properties

    public HelpAndSupportAction Action { get; }
    public Enum.HelpAndSupportIssue IssueType { get; set; }
    bool IsLoggedIn { get; }

    #endregion

    #region Overrides

    public override string ID => "HelpAndSupportAction";
    public override Dictionary<string, string> Properties()
    {
      return new Dictionary<string, string>()
      {
        { "Action", Action.ToString() },
        { "IssueType", IssueType.ToString() },
        { "IsLoggedIn", IsLoggedIn.ToString() }
      };
    }


    #endregion

  }
}
