/*
 * Sends app events to App Center Analytics and logs each one. TrackEvent first logs the whole
 * event. When there are more properties than App Center allows per event, it splits them into
 * several events with the same name, each carrying at most the limit. TrackEventWithProperty wraps
 * one name-value pair and goes through the same path.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Analytics
{
  public class AppCenterAnalytics : IAppAnalytics
  {
    private const int MaximumPropertyCount = Constants.Analytics.APP_CENTER_PROPERTY_LIMIT;

    /// <inheritdoc />
    public async Task<bool> IsEnabledAsync()
    {
      return await Microsoft.AppCenter.Analytics.Analytics.IsEnabledAsync();
    }

    /// <inheritdoc />
    public async Task SetEnabledAsync(bool isEnabled)
    {
      await Microsoft.AppCenter.Analytics.Analytics.SetEnabledAsync(isEnabled);
    }

    /// <inheritdoc />
    public void TrackEvent(string eventName, Dictionary<string, string> properties = null)
    {
     
      // Logged before splitting, so the log shows every property in one entry even when several
      // events are sent.
      App.Logger().Info(BuildLogMessage(eventName, properties)); 

      properties = properties ?? new Dictionary<string, string>();

      // Example with a limit of 20 and 45 properties: two loop passes send 20 each and remove
      // them, leaving 5 for the final call. Keys are removed from the caller's own dictionary, so
      // afterwards it holds only the properties sent last.
      while (properties.Count > MaximumPropertyCount)
      {
        App.Logger().Warn($"App Center Analytics limits properties to {MaximumPropertyCount} - sending multiple events");

        var eventProps = properties.Take(MaximumPropertyCount).ToDictionary(x => x.Key, y => y.Value);

        foreach (var key in eventProps.Keys)
          properties.Remove(key);

        Microsoft.AppCenter.Analytics.Analytics.TrackEvent(eventName, eventProps);
      }

      // Also runs with an empty dictionary, so an event with no properties is still sent once.
      Microsoft.AppCenter.Analytics.Analytics.TrackEvent(eventName, properties);
    }

    /// <inheritdoc />
    public void TrackEventWithProperty(string eventName, string property, string propertyValue)
    {
      var props = new Dictionary<string, string>()
      {
        { property, propertyValue }
      };

      TrackEvent(eventName, props);
    }

    /// <summary>
    /// With null properties the result is "&lt;//=== EVENT name ===//&gt;" on one line. Otherwise
    /// it starts on a new line and lists each property as "P key: value" on its own line.
    /// </summary>
    private string BuildLogMessage(string eventName, Dictionary<string, string> properties)
    {
      var message = $"<//=== EVENT {eventName}";

      if(properties != null)
      {
        message = Environment.NewLine + message;
        foreach(var p in properties)
        {
          message += Environment.NewLine + $"P {p.Key}: {p.Value}";
        }
        message += Environment.NewLine;
      }

      message += " ===//>";

      return message;
    }
  }
}
