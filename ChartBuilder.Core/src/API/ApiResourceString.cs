/*
 * Holds the request paths that the API layer posts to. Most are built by joining a product segment
 * and a version segment into one base path, then adding an endpoint segment. Callers such as
 * ArrangementsAPI pass these strings to the API processor. IsAuthenticationResource sorts out the
 * sign-in and account paths.
 */
namespace ChartBuilder.Core.API {
  public static class ApiResourceString {
    /// <summary>
    /// Uses exact, case-sensitive string equality against the current values of four fields, so
    /// "/chartbuilder/v4/authenticate" matches but the same path with a trailing slash does not.
    /// Sos is not one of the four.
    /// </summary>
    public static bool IsAuthenticationResource(string resource) {
      return resource == Authenticate || resource == OrganizationChange || resource == Register || resource == Promote;
    }

    /// <summary>
    /// Static field initializers run in textual order, so these two must stay above _baseUri, and
    /// _baseUri above every field that interpolates it. If moved below, they would still be null
    /// when read and the paths would silently lose their prefix.
    /// </summary>
    private static readonly string _product = "/chartbuilder";
    private static readonly string _version = "/v4";
    /// <summary>
    /// Evaluates to "/chartbuilder/v4".
    /// </summary>
    private static readonly string _baseUri = $"{_product}{_version}";

    /// <summary>
    /// A full absolute URL rather than a path under the base, so it does not depend on the product
    /// or version segments.
    /// </summary>
    public static string ConnectionCheck = "https://cdn.example/public/alive.json";

    /// <summary>
    /// Resolves to "/chartbuilder/v4/authenticate", which the next three authenticate paths extend.
    /// </summary>
    public static string Authenticate = $"{_baseUri}/authenticate";
    public static string OrganizationChange = $"{_baseUri}/authenticate/organizationChange";
    public static string Sos = $"{_baseUri}/sos";
    public static string Register = $"{_baseUri}/authenticate/register";
    public static string Promote = $"{_baseUri}/authenticate/promote";

    public static string KeyList = $"{_baseUri}/charts/keylist";
    public static string CapoList = $"{_baseUri}/charts/capolist";
    public static string Setlist = $"{_baseUri}/setlist";
    public static string PurchasedChartList = $"{_baseUri}/charts/list";
    public static string SetlistList = $"{_baseUri}/setlist/list";
    public static string SetlistCreate = $"{_baseUri}/setlist/create";
    public static string SetlistPin = $"{_baseUri}/setlist/pin";
    public static string SetlistDelete = $"{_baseUri}/setlist/delete";

    public static string RequestChart = $"{_baseUri}/charts/request";
    public static string RequestNewSongChart = $"{_baseUri}/charts/requestNew";

    public static string TopSongs = $"{_baseUri}/dralalio/topsongs";
    public static string NewReleases = $"{_baseUri}/dralalio/newreleases";
    public static string Discovery = $"{_baseUri}/dralalio/discovery";

    public static string Albums = $"{_baseUri}/search/albums";
    public static string AlbumDetail = $"{_baseUri}/album/details";
    public static string Artists = $"{_baseUri}/search/artists";
    public static string DralalioSearch = $"{_baseUri}/search";
    public static string DralalioSongs = $"{_baseUri}/search/songs";

    public static string ChartDownload = $"{_baseUri}/charts/details";
    public static string DemoSetlistChart = $"{_baseUri}/charts/download";
    public static string Themes = $"{_baseUri}/search/themes";
    public static string Genre = $"{_baseUri}/search/genres";
    public static string SubscriptionInfo = $"{_baseUri}/dralalio/subscription";
    public static string AppleReceipt = $"{_baseUri}/subscription/apple/receipt";

    public static string CloudChartList = $"{_baseUri}/cloud";
    public static string CloudChart = $"{_baseUri}/cloud/details";
    public static string UpdateSetlistPeople = $"{_baseUri}/setlist/updatepeople";
    public static string SetlistPeople = $"{_baseUri}/setlist/people";
    public static string NotifyPeople = $"{_baseUri}/setlist/notifypeople";

    public static string SetlistSave = $"{_baseUri}/setlist/save";
    public static string SetlistEdit = $"{_baseUri}/setlist/edit";
    public static string SetlistCopy = $"{_baseUri}/setlist/copy";
    public static string SetlistDemo = $"{_baseUri}/setlist/demo";
    public static string Library = $"{_baseUri}/library";
    public static string PdfList = $"{_baseUri}/pdfChart/list";
    public static string PdfDownload = $"{_baseUri}/pdfChart/download";

    public static string PlaybackSyncDiscover = $"{_baseUri}/playbacksync";
    public static string ServiceTypeList = $"{_baseUri}/setlist/servicetypes";

    public static string Annotation = $"{_baseUri}/annotation";
    public static string AnnotationList = $"{_baseUri}/annotation/list";
    public static string AnnotationUpdate = $"{_baseUri}/annotation/update";
    public static string AnnotationCreate = $"{_baseUri}/annotation/create";
    public static string AnnotationDelete = $"{_baseUri}/annotation/delete";
    public static string AnnotationDetails = $"{_baseUri}/annotation/details";
    public static string AnnotationRename = $"{_baseUri}/annotation/rename";
    public static string AnnotationDuplicate = $"{_baseUri}/annotation/duplicate";

    /// <summary>
    /// These two skip the version segment, giving "/chartbuilder/rehearsalMix/player" and
    /// "/chartbuilder/rehearsalMix/play".
    /// </summary>
    public static string RehearsalMixPlayer = $"{_product}/rehearsalMix/player";
    public static string RehearsalMixPlay = $"{_product}/rehearsalMix/play";
	
    public static string Logout = $"{_baseUri}/logout";

    /// <summary>
    /// CreateAsync and UpdateAsync both post to ArrangementSave, and only their request bodies
    /// differ.
    /// </summary>
    public static string ArrangementList = $"{_baseUri}/arrangement/list";
    public static string ArrangementDetails = $"{_baseUri}/arrangement/details";
    public static string ArrangementSave = $"{_baseUri}/arrangement/save";
    public static string ArrangementDelete = $"{_baseUri}/arrangement/delete";
  }
}
