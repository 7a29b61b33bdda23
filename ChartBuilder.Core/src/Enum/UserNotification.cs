/*
 * Identifies user-facing notices, prompts and feature ads; values are implicit, so inserting a
 * member mid-list renumbers those after it.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum UserNotification
    {
        SubscriptionExpiry,
        AppStoreReview,
        WhatsNewSyncedSetlistTooltip,
        WhatsNewiOS2PointZero,
        NewToPlaybackSync,
        DemoSetlist,
        DemoSetlistStartupAd,
        AnnotationsDuplicateSections,
        AnnotationsStartupAd,
        TextSizeAd,
        PDFAd,
        RMixGuideCuesWarning,
        ArrangementsAd,
        WhatsNew
    }
}
