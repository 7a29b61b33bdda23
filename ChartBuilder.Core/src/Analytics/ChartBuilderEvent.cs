/*
 * Defines the common shape of analytics events and a static entry point for sending them.
 * ChartBuilderEvents holds event-name strings and one helper per event type; each helper builds
 * the matching event and calls Track at once. ChartBuilderEvent requires an ID and a Properties
 * method, and Track passes both to App.Analytics.TrackEvent. A new event type therefore only needs
 * to supply those two members.
 */
using System;
using System.Collections.Generic;

namespace ChartBuilder.Core.Analytics
{
  public static class ChartBuilderEvents
  {
    public const string RESTORE_APP_PURCHASES = "RestoreAppPurchases";
    public static string CHART_PRO_LEARN_MORE = "ChartProLearnMoreClicked";
    public static string BLUETOOTH_DEVICE_MAPPED = "BluetoothDeviceMapped";
    public const string SONG_MAP_NAVIGATION_ACTION = "SongMapNavigation";
    public const string NAVIGATE_SETLIST_FROM_DROPDOWN = "NavigateSetlistFromDropDown";
    public const string APP_ERROR = "AppError";
    public const string SERVER_RESPONSE_ERROR_RESULT = "ServerResponseErrorResult";
    public const string APP_SCREEN_CAPTURE = "ScreenCapture";
    public const string APP_VIDEO_CAPTURE = "VideoCapture";
    public const string USER_OPENS_APP_FROM_LINK = "UserOpensAppFromLink";
    public static string DEMO_MODE_AD_VIEWED = "DemoModeAdViewed";
    public static string PLAYBACK_SYNC_CONNECTED = "PlaybackSyncConnected";
    public static string PLAYBACK_SYNC_RECONNECTED = "PlaybackSyncReconnected";
    public static string PLAYBACK_SYNC_RECONNECT_TIMED_OUT = "PlaybackSyncReconnectTimedOut";

    public static void TrackChartCustomizationsUpdate(Domain.ChartCustomizations customizations)
    {
      new ChartCustomizationsUpdateEvent(customizations).Track();
    }

    /// <summary>
    /// This form leaves the event's Source at its default, so what is sent follows
    /// ChartPreviewEvent's NotSet check; TrackChartPreviewFromSource sets only the source instead.
    /// </summary>
    public static void TrackChartPreviewAttributes(string language, bool isPlaceholder, Enum.ChartContentType contentType)
    {
      new ChartPreviewEvent(language, isPlaceholder, contentType).Track();
    }

    public static void TrackOpenSetlistChart(bool hasCapo, bool isDefaultKey, string language, bool isPlaceholder, Enum.ChartContentType contentType)
    {
      new OpenSetlistChartEvent(hasCapo, isDefaultKey, language, isPlaceholder, contentType).Track();
    }

    public static void TrackChartPreviewFromSource(ChartPreviewSource source)
    {
      new ChartPreviewEvent(source).Track();
    }

    /// <summary>
    /// Nothing is sent when source is SongsBrowseSource.SetlistBuilder, because SongsBrowseEvent
    /// overrides Track to skip that source.
    /// </summary>
    public static void TrackSongsBrowse(SongsBrowseSource source, string searchText = null)
    {
      new SongsBrowseEvent(source, searchText).Track();
    }

    public static void TrackSetlistAction(AnalyticsSetlistAction action)
    {
      new SetlistActionEvent(action).Track();
    }
    public static void TrackAddSongToSetlist(AddSongToSetlistSource source, bool isPlaceholder, bool isSetlistBuilderOpen)
    {
      new AddSongsToSetlistEvent(source, isPlaceholder, isSetlistBuilderOpen).Track();
    }

    public static void TrackSetlistFilterChanged(SetlistFilterOption filterOption)
    {
      new SetlistFilterChangedEvent(filterOption).Track();
    }

    public static void TrackHelpAndSupportAction(HelpAndSupportAction action, Enum.HelpAndSupportIssue issueType, bool isLoggedIn)
    {
      new HelpAndSupportActionEvent(action, issueType, isLoggedIn).Track();
    }

    public static void TrackAuthenticationAction(AuthenticationAction action)
    {
      new AuthenticationActionEvent(action).Track();
    }

    public static void TrackOpenSubscriptionPage(OpenSubscriptionPageEventSource source)
    {
      new OpenSubscriptionPageEvent(source).Track();
    }

    /// <summary>
    /// The user ID is sent as a property value as given; websiteLink defaults to false.
    /// </summary>
    public static void TrackSubscriptionPurchase(Enum.ChartBuilderSubscriptionType subscriptionType, string userID, bool websiteLink = false)
    {
      new SubscriptionPurchaseEvent(subscriptionType, userID, websiteLink).Track();
    }

    /// <summary>
    /// reason is passed through unchanged as the Reason property.
    /// </summary>
    public static void TrackPlaybackSyncDisconnected(string reason)
    {
      new PlaybackSyncDisconnectedEvent(reason).Track();
    }

    public static void TrackRehearsalMixError(string file)
    {
      new RehearsalMixErrorEvent(file).Track();
    }

    public static void TrackChartFontSize(Enum.ChartFontSize fontSize)
    {
      new SelectedChartFontSizeEvent(fontSize).Track();
    }
  }

  public abstract class ChartBuilderEvent
  {
    /// <summary>
    /// Unique identifier for this event type.
    /// </summary>
    public abstract string ID { get; }

    /// <summary>
    /// Contextual properties for this specific event.
    /// </summary>
    public abstract Dictionary<string, string> Properties();

    /// <summary>
    /// Properties is called afresh on every Track, so settable values are read as they are at send
    /// time. Subclasses may override this to skip sending, as SongsBrowseEvent does.
    /// </summary>
    public virtual void Track()
    {
      App.Analytics.TrackEvent(ID, Properties());
    }
  }


}
