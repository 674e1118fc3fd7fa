/*
 * Hosts a WebView2 control that fetches map tiles one at a time and saves a PNG snapshot of each
 * rendered page as the tile file. DownloadTile builds each tile address from the current settings,
 * sets the view's Source and then polls the Navigating map. The NavigationStarting handler adds
 * the navigation id, and the NavigationCompleted handler writes the image (or classifies a failure
 * through IsTerminationError) before removing the id, which releases that poll. FormLoad runs
 * CheckTileVersion, which steps version numbers upward through the same view until a reply page
 * looks invalid, and stores each version that loaded. The ShouldTerminate flag is shared by all of
 * these loops and ends them, and Window_Loaded must finish and set IsReady before FormLoad does
 * any work.
 */
using Microsoft.Web.WebView2.Core;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Shoreline_Tracer
{
    public partial class WndWebView : Window
    {
        private readonly ClassLog Log = new ClassLog("WndWebView");

        /// <summary>
        /// Maps each in-progress, non-blank navigation id to its URI. NavigationStarting adds
        /// entries, and EndNavigation or the failure paths remove them, so a count of zero is what
        /// the download and version-check loops wait for.
        /// </summary>
        private readonly Dictionary<ulong, string> Navigating = new();

        /// <summary>
        /// Set when a version check meets a page equal to the registered version; together with
        /// FoundNewVersion it decides whether a later invalid page ends the check as a success.
        /// </summary>
        private bool FoundSameVersion = false;
        /// <summary>
        /// Set once CheckTileVersion stores a higher version; cleared at the start of each check.
        /// </summary>
        private bool FoundNewVersion = false;
        /// <summary>
        /// True once ContentLoading reports a non-error page for the current navigation;
        /// NavigationStarting clears it, and the capture waits up to 5 seconds for it before taking
        /// the snapshot.
        /// </summary>
        private bool contentLoading = false;
        /// <summary>
        /// While true, NavigationCompleted holds off its work; EndNavigation clears it after every
        /// completed navigation.
        /// </summary>
        private bool busyWait = false;
        /// <summary>
        /// Marks that the latest navigation is about:blank, so the completion and content handlers
        /// ignore it and it never enters Navigating.
        /// </summary>
        private bool IsBlank = false;

        /// <summary>
        /// Server tokens substituted for {S}; the constructor and each DownloadTile replace this
        /// default with the configured list split on spaces.
        /// </summary>
        private string[] servers = new string[] { "0", "1", "2", "3" };
        /// <summary>
        /// Raw space-separated server list read by FormLoad and passed to CheckTileVersion.
        /// </summary>
        private string serverList = "";
        /// <summary>
        /// Next position in DownloadTile's server rotation; it is a byte and is wrapped to 0 after
        /// the last server.
        /// </summary>
        private byte serverIndex = 0;

        /// <summary>
        /// Tile address template with {S}, {V}, {X}, {Y} and {Z} placeholders, read again before
        /// every download.
        /// </summary>
        private string uriSource = "";
        /// <summary>
        /// Template that FormLoad reads for the version check; CheckTileVersion receives it as a
        /// parameter of the same name.
        /// </summary>
        private string uriFormat = "";

        /// <summary>
        /// Version text substituted for {V} in download addresses.
        /// </summary>
        private string tileVersion = "";

        /// <summary>
        /// Picks the server for each version check.
        /// </summary>
        private readonly System.Random random = new();

        /// <summary>
        /// Folder that FormLoad requires to exist before it starts a version check.
        /// </summary>
        private string tileCacheFolder = "";

        /// <summary>
        /// Destination path that the NavigationCompleted handler writes the snapshot to; when it is
        /// empty, the finished page is not saved, as during a version check.
        /// </summary>
        private string dstFile = "";

        /// <summary>
        /// Tile key in z\x\y form, used to record a not-found tile and to test for a bad tile.
        /// </summary>
        private string tile = "";
        /// <summary>
        /// Per-user settings instance; Window_Loaded reloads it and Window_Closing saves it.
        /// </summary>
        protected Settings DefaultSettings = new Settings();

        /// <summary>
        /// Per-user window positions stored through ApplicationSettingsBase; each property reads
        /// and writes the settings dictionary under its own name and unboxes the value to double.
        /// </summary>
        protected sealed class Settings : ApplicationSettingsBase
        {
            /// <summary>
            /// Screen position that ShowWindow restores; SetShow stores it only when the window was
            /// inside the primary screen, and it defaults to 100.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("100")]
            public double ShowTop
            {
                get
                {
                    return ((double)this["ShowTop"]);
                }
                set
                {
                    this["ShowTop"] = value;
                }
            }

            /// <summary>
            /// Horizontal counterpart of ShowTop, written and read together with it.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("100")]
            public double ShowLeft
            {
                get
                {
                    return ((double)this["ShowLeft"]);
                }
                set
                {
                    this["ShowLeft"] = value;
                }
            }

            /// <summary>
            /// Last window top recorded by Window_Closing, even when the window sits off screen;
            /// defaults to 10.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("10")]
            public double Top
            {
                get
                {
                    return ((double)this["Top"]);
                }
                set
                {
                    this["Top"] = value;
                }
            }

            /// <summary>
            /// Last window left, recorded together with Top on each close request.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("10")]
            public double Left
            {
                get
                {
                    return ((double)this["Left"]);
                }
                set
                {
                    this["Left"] = value;
                }
            }
        }

        /// <summary>
        /// Shared stop flag: every wait loop here ends when it is set, and DownloadTile and
        /// CheckTileVersion return false once it is true; callers, failure paths and the user's
        /// answers all set it.
        /// </summary>
        public bool ShouldTerminate { get; set; } = false;
        /// <summary>
        /// True while one DownloadTile call owns the web view, so a second call waits until the
        /// first has finished.
        /// </summary>
        public bool IsDownloadBusy { get; private set; } = false;
        /// <summary>
        /// Set when a navigation ends with ConnectionAborted; no code in this class clears it.
        /// </summary>
        public bool ConnectionStopped { get; set; } = false;
        /// <summary>
        /// Set by WndWebView_Closed after the web view is disposed; Window_VisibleChanged stops
        /// work when it is true.
        /// </summary>
        public bool IsClosed { get; private set; } = false;
        /// <summary>
        /// Set at the end of Window_Loaded once the WebView2 core is initialized; FormLoad does
        /// nothing until then.
        /// </summary>
        public bool IsReady { get; private set; } = false;
        /// <summary>
        /// Cleared at the start of each download and set when the navigation answers 404; it stays
        /// set after DownloadTile returns true for that missing tile.
        /// </summary>
        public bool TileNotFound { get; set; } = false;
        /// <summary>
        /// The Current counters cover the present run and are zeroed by ClearDownloadCounts, while
        /// the Total counters and RecentTileRequests only ever grow in this class.
        /// </summary>
        public uint CurrentTileDownloads { get; set; } = 0;
        public uint CurrentTilesNotFound { get; set; } = 0;
        public uint CurrentTileRequests { get; set; } = 0;
        public uint CurrentTileErrors { get; set; } = 0;
        public uint CurrentTileBads { get; set; } = 0;
        public uint TotalTileDownloads { get; set; } = 0;
        public uint TotalTilesNotFound { get; set; } = 0;
        public uint TotalTileRequests { get; set; } = 0;
        public uint TotalTileErrors { get; set; } = 0;
        public uint TotalTileBads { get; set; } = 0;
        public uint RecentTileRequests { get; set; } = 0;

        /// <summary>
        /// Wires the WebView2 startup, then reads the tile URL, version and server list; missing
        /// settings are only logged, so construction always completes.
        /// </summary>
        public WndWebView()
        {
            InitializeComponent();

            // Limits connections made through ServicePointManager in this process to TLS 1.1 and
            // 1.2.
            System.Net.ServicePointManager.SecurityProtocol = 
                SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Navigation handlers are attached only when this initialization reports success.
            webView.CoreWebView2InitializationCompleted += CoreWebView2_InitializationCompleted;

            // Creating the core when the control loads, then showing about:blank, gives the first
            // navigation a page that NavigationStarting marks as blank, so it never enters
            // Navigating.
            webView.Loaded += async (_, _) =>
            {
                try
                {
                    //  Initialize the core web view.
                    await webView.EnsureCoreWebView2Async().ConfigureAwait(true);
                    //  Configure the web view instance.
                    webView.Source = new Uri("about:blank");
                }
                catch (Exception err)
                {
                    // Errors raised after a stop was requested are dropped without logging.
                    if (ShouldTerminate) return;
                    Log.Write(true, "@E74.001", $"WndWebView webView.Loaded: {err.Message}");
                }
            };

            Closed += WndWebView_Closed;
            try
            {
                // These reads are repeated before every download; the reads here only seed the
                // fields and report problems.
                uriSource = ClassData.GetTileURL();
                tileVersion = ClassData.TileVersion;
                servers = ClassData.GetTileServers().Split(' ');

                // Each throw only routes its message into the log below; the fields keep whatever
                // was read.
                if (string.IsNullOrWhiteSpace(tileVersion))
                {
                    throw new Exception("The tile 'version' is undefined.");
                }
                if (servers == null || servers.Length == 0)
                {
                    throw new Exception("The tile server list is undefined.");
                }
            }
            catch (Exception err)
            {
                Log.Write(true, "@E74.002", $"WndWebView constructor: {err.Message}");
            }
        }

        /// <summary>
        /// Pressing Z calls ClassHelp.Show with the key "WndWebView"; the event is not marked
        /// handled, and other keys are left alone.
        /// </summary>
        private void Keyboard_PreviewKeyDown(object _, KeyEventArgs e)
        {
            //  Z - Zee - Help
            if (e.Key == Key.Z)
            {
                ClassHelp.Show("WndWebView");
                return;
            }
        }

        /// <summary>
        /// Scans version numbers upward from v, at most 100 of them, loading tile z/x/y for each
        /// and reading the page body; each version whose page IsInvalidHtml accepts is stored with
        /// ClassData.SetTileVersion and shown in the main window. Returns true when the scan meets
        /// an invalid page after an accepted version; returns false when the first page is invalid,
        /// on a navigation error, or when all 100 were accepted. Example: registered 118, v "120":
        /// 120 and 121 load, 122 fails, so 121 is stored and true returned.
        /// </summary>
        private async Task<bool> CheckTileVersion(string s, string v, byte z, int x, int y, string uriFormat)
        {
            Cursor = Cursors.Wait;

            // A fresh check clears any earlier stop and the new-version flag.
            ShouldTerminate = false;
            FoundNewVersion = false;

            // The last download's tile is cleared, so no version page is saved as that tile.
            dstFile = "";
            tile = "";

            // oldVersion is the registered version before the scan; it decides below whether a
            // loaded version counts as new or the same.
            if (!int.TryParse(ClassData.TileVersion, out int oldVersion))
            {
                _ = MB.OK(
                    this,
                    $"The current tile version '{ClassData.TileVersion}' is invalid.\r\n\r\n" +
                    $"In the 'Tiles' menu, 'Downloads' menu, 'Tile version' text box, " +
                    $"enter a valid version number such as {ClassData.TileVersion} or higher. Then click the 'Update' button.",
                    "Could not check for the latest tile version");
                Log.Write(true, "@E74.003", $"Invalid tile version '{ClassData.TileVersion}'.");
                return false;
            }

            Log.Write($"Tile version check started {DateTime.Now:yyyy/MM/dd HH:mm:ss} . . .");
            Log.Write($"CheckTileVersion[1]: s=\"{s}\" v={v} x={x} y={y}\r\nuriFormat=\"{uriFormat}\"");

            // This local array shadows the servers field, which stays as it was; one token is
            // picked here and used for the whole scan.
            string[] servers = s.Split(' ');
            if (servers is not null && servers.Length > 0)
            {
                // Picks a random server; with one server it is index 0.
                s = servers[random.Next(0, servers.Length)];
            }

            // A non-numeric v skips the scan and reaches the message at the end.
            if (int.TryParse(v, out int priorVersion))
            {
                // Starting below the registered version goes on only when the MB.Yes call returns
                // true; otherwise the check ends with false.
                if (int.TryParse(ClassData.TileVersion, out int registeredVersion) && priorVersion < registeredVersion)
                {
                    string warning = "";       
                    // For example, start 300 against registered 450 gives 150, so the text adds
                    // that only 100 versions are tried.
                    int difference = registeredVersion - priorVersion;
                    if (difference > 100)
                    {
                        //  Limit the number of searches to N versions, e.g. 100.
                        warning = $"The difference in versions is '{difference}'.\r\n\r\n" +
                                  $"From the starting version '{priorVersion}',\r\n" +
                                  $"the program will only check 100 possible versions.\r\n\r\n";
                    }

                    Cursor = Cursors.Arrow;
                    if (!MB.Yes(
                        this, 
                        $"The start-point tile version '{priorVersion}'\r\n" +
                        $"is less than the registered version '{registeredVersion}'.\r\n\r\n" +
                        warning +
                        $"Do you still want to scan for a current tile version?",
                        "Check for a new tile version"))
                    {
                        return false;
                    }
                }

                ShouldTerminate = false;
                // The scan covers priorVersion to priorVersion + 99, e.g. 120 through 219;
                // priorVersion moves up as versions are accepted, but lastVersion stays fixed.
                int lastVersion = priorVersion + 100;
                int nv;
                for (nv = priorVersion; nv < lastVersion; nv++)
                {
                    Cursor = Cursors.Wait;
                    // Placeholders are replaced regardless of case; the null culture for {S} means
                    // the current culture is used.
                    string url = uriFormat;
                    url = url.Replace("{S}", s, true, null);
                    url = url.Replace("{V}", $"{nv}", StringComparison.InvariantCultureIgnoreCase);
                    url = url.Replace("{Z}", $"{z}", StringComparison.InvariantCultureIgnoreCase);
                    url = url.Replace("{X}", $"{x}", StringComparison.InvariantCultureIgnoreCase);
                    url = url.Replace("{Y}", $"{y}", StringComparison.InvariantCultureIgnoreCase);

                    Log.Write($"Tile version check '{nv}' to '{lastVersion}' . . .");
                    Log.Write($"URL: '{url}'");

                    // The Uri constructor throws on a malformed address outside the try below, so
                    // the exception leaves this method and FormLoad's catch reports it.
                    Uri uri = new(url);

                    try
                    {
                        // The blank page is set first; NavigationStarting marks it as blank, so
                        // only the tile navigation that follows enters Navigating.
                        webView.Source = new Uri("about:blank");

                        MainWindow.Object.SetStatus($"Tile version check {nv} of {lastVersion}: {url}");
                        webView.Source = uri;

                        // Up to 100 polls of 50 ms (about 5 s) for NavigationStarting to record
                        // the request, then up to another 5 s for the completion handler to remove
                        // it; when time runs out, the page is read as it stands.
                        for
                        (
                            int i = 0;
                            i < 100 && Navigating.Count == 0 && !ShouldTerminate;
                            i++
                        )
                        {
                            await ClassGlobal.Delay("@D74.004", 50);
                        }

                        for
                        (
                            int i = 0;
                            i < 100 && Navigating.Count > 0 && !ShouldTerminate;
                            i++
                        )
                        {
                            await ClassGlobal.Delay("@D74.005", 50);
                        }
                    }
                    catch (Exception err)
                    {
                        Cursor = Cursors.Arrow;
                        _ = MB.Yes(this, $"URL: {url}\r\n" + err.Message, "Could not navigate to the URL");
                        Log.Write("CheckTileVersion[3]: " + err.Message + "\r\nExit");
                        Cursor = Cursors.Arrow;
                        return false;
                    }

                    // A stop during the wait still counts as success if some version was already
                    // accepted; a failing Log.Delete is ignored.
                    if (ShouldTerminate)
                    {
                        if (FoundNewVersion || FoundSameVersion)
                        {
                            try { Log.Delete(); } catch { }
                            return true;
                        }
                        return false;
                    }

                    // ExecuteScriptAsync returns the body markup JSON-encoded as a quoted string;
                    // an empty result or an error text in it ends the scan.
                    string html = await webView.CoreWebView2.ExecuteScriptAsync("document.body.outerHTML");
                    // Reaching a rejected page after an accepted one is the normal end of a scan,
                    // because the last accepted version is already stored.
                    if (IsInvalidHtml(html))
                    {
                        if (FoundNewVersion || FoundSameVersion)
                        {
                            try { Log.Delete(); } catch { }
                            return true;
                        }

                        // With nothing accepted, the main window's version box and button are
                        // tinted pink and the check fails.
                        MainWindow.Object.tbTileVersion.Background = Brushes.Pink;
                        MainWindow.Object.bnTileVersion.Background = Brushes.Pink;
                        return false;
                    }

                    // On the first round nv equals priorVersion, so the choice falls to the
                    // comparison with the registered version; in later rounds priorVersion trails
                    // nv by one, and this branch stores nv.
                    if (priorVersion < nv)
                    {
                        string newVersion = $"{nv}";
                        FoundNewVersion = true;

                        ClassData.SetTileVersion(newVersion);

                        MainWindow.Object.bnTileVersion.Content = newVersion;
                        MainWindow.Object.tbTileVersion.Text = newVersion;

                        priorVersion = nv;
                    }
                    else if (oldVersion < nv)
                    {
                        // Reached on the first round when the start version is above the
                        // registered one, e.g. v 120 against 118.
                        string newVersion = $"{nv}";
                        FoundNewVersion = true;

                        ClassData.SetTileVersion(newVersion);

                        MainWindow.Object.bnTileVersion.Content = newVersion;
                        MainWindow.Object.tbTileVersion.Text = newVersion;

                        priorVersion = nv;
                    }
                    else if (oldVersion == nv)
                    {
                        // A start version equal to the registered one is confirmed without being
                        // stored again, and the scan moves on to look for a higher one.
                        FoundSameVersion = true;
                        priorVersion = nv;
                    }
                    else
                    {
                        //  Version found with no or invalid data.
                        Log.Write($"CheckTileVersion[12]: The new version='{nv}'");
                        // Only a start below the registered version gets here, on its first
                        // accepted page, e.g. v 110 against 118; the method then returns true
                        // without storing anything.
                        Cursor = Cursors.Arrow;
                        return true;
                    }
                }

                // All 100 versions were accepted, so the last one stored may not be the highest,
                // and the result is false.
                Log.Write(
                    $"The tile version check ended at version {nv}.\r\n" +
                    $"There might be a higher version.\r\n" +
                    $"Exit.\r\n");
                return false;
            }

            // v was not a number, so no scan ran.
            Cursor = Cursors.Arrow;
            _ = MB.Yes(this, $"Could not convert the text version '{v}' to an integer value.",
                "Could not check for a newer tile version");

            Log.Write($"CheckTileVersion[14]: Could not convert the text version '{v}' to an integer value.\r\nExit.\r\n");
            return false;
        }

        /// <summary>
        /// Classifies a failed navigation. A 404 is counted as a missing tile and does not end the
        /// download. Connection-type errors wait in WaitForInternet and return false. Certificate,
        /// redirect, server-response, credential and unlisted errors return true, and the
        /// completion handler then asks whether to go on. Every status except 404 adds to the error
        /// counts, and a false from DownloadCountShow sets the stop flag and returns false instead.
        /// </summary>
        private async Task<bool> IsTerminationError(CoreWebView2NavigationCompletedEventArgs e)
        {
            string header;
            bool shouldTerminate;

            try
            {
                // Failures while the source reads "about:blank/" are neither counted nor logged.
                if (webView.Source.ToString() == "about:blank/") return false;

                int code = e.HttpStatusCode;
                int error = (int)e.WebErrorStatus;
                string status = e.WebErrorStatus.ToString();
                // The status code is cast to HttpStatusCode only for its name in the log; a number
                // with no enum member prints as digits.
                string reason = ((HttpStatusCode)code).ToString();

                if (code == 404)
                {
                    TileNotFound = true;
                    // The tile key is passed on for the not-found list; the call's result is not
                    // used.
                    ClassTiles.ShouldAppendTileNotFound(tile);
                    TotalTilesNotFound++;
                    CurrentTilesNotFound++;

                    // Over the limit, a shoreline missing-tiles run, counting each zoom pass, only
                    // raises a notification; otherwise the user may stop or raise the limit by
                    // 100, e.g. 500 becomes 600.
                    if ((ClassData.IsDownloadingShorelineMissingTiles ? CurrentTilesNotFound : TotalTilesNotFound) > ClassData.MaxDownloadsNotFound)
                    {
                        if (ClassData.IsDownloadingShorelineMissingTiles)
                        {
                            ClassData.NotifyMaximumTilesNotFound = true;
                            return false;
                        }

                        if (MB.No(this,
                            $"The missing tile download 'not found' count = {TotalTilesNotFound} exceeds the 'not found' limit {ClassData.MaxDownloadsNotFound}.\r\n\r\n" +
                            $"The program can increase the 'not-found-limit' by 100.\r\n\r\n" +
                            $"Do you want to continue downloading missing tiles?",
                            "Verify: Continue downloading missing tiles"))
                        {
                            ShouldTerminate = true;
                            return false;
                        }
                        else
                        {
                            ClassData.MaxDownloadsNotFound += 100;
                        }
                    }

                    // The result of the count display is ignored here, so a 404 never stops the
                    // download through this path.
                    _ = MainWindow.Object.DownloadCountShow();
                    return false;
                }

                string title;
                // Each case picks a log text, a log code and whether the error is fatal; the
                // network-type cases wait for the connection first, so no further tile is
                // requested while offline.
                switch (e.WebErrorStatus)
                {
                    case CoreWebView2WebErrorStatus.CannotConnect:
                        title = "The connection to the destination was not established.";
                        header = "@E74.006";
                        shouldTerminate = true;
                        break;

                    case CoreWebView2WebErrorStatus.CertificateCommonNameIsIncorrect:
                        title = "The SSL certificate common name does not match the web address.";
                        header = "@E74.007";
                        shouldTerminate = true;
                        break;

                    case CoreWebView2WebErrorStatus.CertificateExpired:
                        title = "The SSL certificate has expired.";
                        header = "@E74.008";
                        shouldTerminate = true;
                        break;

                    case CoreWebView2WebErrorStatus.CertificateIsInvalid:
                        title = "The SSL certificate is not valid. The certificate may not match the public key pins for the host name, the certificate is signed by an untrusted authority or using a weak sign algorithm, the certificate claimed DNS names violate name constraints, the certificate contains a weak key, the validity period of the certificate is too long, lack of revocation information or revocation mechanism, non-unique host name, lack of certificate transparency information, or the certificate is chained to a legacy Symantec root.";
                        header = "@E74.009";
                        shouldTerminate = true;
                        break;

                    case CoreWebView2WebErrorStatus.CertificateRevoked:
                        title = "The SSL certificate has been revoked.";
                        header = "@E74.010";
                        shouldTerminate = true;
                        break;

                    case CoreWebView2WebErrorStatus.ClientCertificateContainsErrors:
                        title = "The SSL client certificate contains errors.";
                        header = "@E74.011";
                        shouldTerminate = true;
                        break;

                    case CoreWebView2WebErrorStatus.ConnectionAborted:
                        title = "The connection was stopped.";
                        // Only an aborted connection sets ConnectionStopped; the completion
                        // handler also pauses 1 s after it.
                        ConnectionStopped = true;
                        await WaitForInternet();
                        header = "@E74.012";
                        shouldTerminate = false;
                        break;

                    case CoreWebView2WebErrorStatus.ConnectionReset:
                        title = "The connection was reset.";
                        await WaitForInternet();
                        header = "@E74.013";
                        shouldTerminate = false;
                        break;

                    case CoreWebView2WebErrorStatus.Disconnected:
                        title = "The Internet connection has been lost.";
                        await WaitForInternet();
                        header = "@E74.014";
                        shouldTerminate = false;
                        break;

                    case CoreWebView2WebErrorStatus.ErrorHttpInvalidServerResponse:
                        title = "The server returned an invalid or unrecognized response.";
                        header = "@E74.015";
                        shouldTerminate = true;
                        break;

                    case CoreWebView2WebErrorStatus.HostNameNotResolved:
                        title = "The provided host name was not able to be resolved.";
                        await WaitForInternet();
                        header = "@E74.016";
                        shouldTerminate = false;
                        break;

                    case CoreWebView2WebErrorStatus.OperationCanceled:
                        title = "The operation was canceled.";
                        await WaitForInternet();
                        header = "@E74.017";
                        shouldTerminate = false;
                        break;

                    case CoreWebView2WebErrorStatus.RedirectFailed:
                        title = "The request redirect failed.";
                        header = "@E74.018";
                        shouldTerminate = true;
                        break;

                    case CoreWebView2WebErrorStatus.ServerUnreachable:
                        title = "The host is unreachable.";
                        await WaitForInternet();
                        header = "@E74.019";
                        shouldTerminate = false;
                        break;

                    case CoreWebView2WebErrorStatus.Timeout:
                        title = "The connection has timed out.";
                        await WaitForInternet();
                        header = "@E74.020";
                        shouldTerminate = false;
                        break;

                    case CoreWebView2WebErrorStatus.UnexpectedError:
                        title = "An unexpected error occurred.";
                        await WaitForInternet();
                        header = "@E74.021";
                        shouldTerminate = false;
                        break;

                    case CoreWebView2WebErrorStatus.Unknown:
                        title = "An unknown error occurred.";
                        await WaitForInternet();
                        header = "@E74.022";
                        shouldTerminate = false;
                        break;

                    case CoreWebView2WebErrorStatus.ValidAuthenticationCredentialsRequired:
                        title = "Indicates user is prompted with a login, waiting on user action. Initial navigation to a login site will always result = this even if app provides credential using BasicAuthenticationRequested. HTTP response status code in this case is 401. See status code reference here: https://developer.mozilla.org/docs/Web/HTTP/Status.";
                        header = "@E74.023";
                        shouldTerminate = true;
                        break;

                    case CoreWebView2WebErrorStatus.ValidProxyAuthenticationRequired:
                        title = "Indicates that user lacks proper authentication credentials for a proxy server. HTTP response status code in this case is 407. See status code reference here: https://developer.mozilla.org/docs/Web/HTTP/Status.";
                        header = "@E74.024";
                        shouldTerminate = true;
                        break;

                    // Any status not listed above is treated as fatal.
                    default:
                        title = $"WndWebView:IsTerminationError('{code}') code is undefined.";
                        header = "@E74.025";
                        shouldTerminate = true;
                        break;
                }

                // Navigating[e.NavigationId] gives the URI recorded when this navigation started.
                Log.Write(true, $"{header}",
                    $"WndWebView: Web error = {error} {status} '{title}', http status = {code} '{reason}', uri = {Navigating[e.NavigationId]}");

                TotalTileErrors++;
                CurrentTileErrors++;
                // When the count display reports false, the user chose to stop: as in the catch
                // below, the stop is set here, and no second question asks to go on.
                if (!MainWindow.Object.DownloadCountShow())
                {
                    ShouldTerminate = true;
                    return false;
                }

                // True only for the fatal cases above; the caller then chooses between going on
                // and stopping.
                return shouldTerminate;
            }
            catch (Exception err)
            {
                // A failure while classifying counts as an error but returns false; only a false
                // from the count display sets the stop flag.
                TotalTileErrors++;
                CurrentTileErrors++;

                Log.Write(true, "@E74.026",
                    $"IsTerminationError: ID={e.NavigationId} OK={e.IsSuccess} status={e.WebErrorStatus} code={e.HttpStatusCode} {err.Message}, uri={Navigating[e.NavigationId]}");

                if (!MainWindow.Object.DownloadCountShow())
                {
                    ShouldTerminate = true;
                }

                return false;
            }
        }

        /// <summary>
        /// Runs only when a close is not cancelled. It disposes the web view, raises the stop flag
        /// so every waiting loop ends, and drops the control reference so CanDownloadNow returns
        /// false.
        /// </summary>
        private void WndWebView_Closed(object? _, EventArgs __)
        {
            try
            {
                webView.Dispose();
            }
            catch { }

            ShouldTerminate = true;
            IsClosed = true;
            webView = null;
        }

        /// <summary>
        /// Rejects a version-check reply that is empty or mentions error, illegal, not found, 400
        /// or 404 anywhere in its markup, logs one reason chosen in the order 400, 404 or not
        /// found, illegal, error, and restores the arrow cursor; any other page counts as a valid
        /// tile.
        /// </summary>
        private bool IsInvalidHtml(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
            {
                Log.Write("CheckTileVersion[4]: The document.body.outerHTML is empty.\r\nExit.\r\n");
                Cursor = Cursors.Arrow;
                return true;
            }

            html = html.ToLower();

            if (html.Contains("error", StringComparison.InvariantCultureIgnoreCase) ||
                html.Contains("illegal", StringComparison.InvariantCultureIgnoreCase) ||
                html.Contains("not found", StringComparison.InvariantCultureIgnoreCase) ||
                html.Contains("400") ||
                html.Contains("404"))
            {
                Cursor = Cursors.Arrow;
                if (html.Contains("400"))
                {
                    Log.Write("CheckTileVersion: Error 400: Bad Request.\r\nExit.\r\n");
                }
                else if (html.Contains("404") || html.Contains("not found", StringComparison.InvariantCultureIgnoreCase))
                {
                    Log.Write("CheckTileVersion: Error 404: Tile not found.\r\nView an area with tiles and try again.\r\nExit.\r\n");
                }
                else if (html.Contains("illegal", StringComparison.InvariantCultureIgnoreCase))
                {
                    Log.Write("CheckTileVersion: The tile version request 'text' is illegal.\r\nExit.\r\n");
                }
                else if (html.Contains("error", StringComparison.InvariantCultureIgnoreCase))
                {
                    Log.Write("CheckTileVersion: The tile version request 'text' is invalid.\r\nExit.\r\n");
                }
                else
                {
                    Log.Write("CheckTileVersion: Invalid request reply.\r\nExit.\r\n");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears cookies, disk cache, file systems, cache storage, local storage and history of
        /// the view's profile, then uses the DevTools protocol to clear the browser cache and turn
        /// caching off for the page. Does nothing before the core exists; the first failing step
        /// skips the rest and is only logged.
        /// </summary>
        private async Task ClearWebViewCache()
        {
            if (webView.CoreWebView2 is not null)
            {
                var profile = webView.CoreWebView2.Profile;
                try
                {
                    await profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.Cookies);
                    await profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.DiskCache);
                    await profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.FileSystems);
                    await profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.CacheStorage);
                    await profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.LocalStorage);
                    await profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.BrowsingHistory);
                    _ = await webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.clearBrowserCache", "{}");
                    _ = await webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.setCacheDisabled", "{\"cacheDisabled\":true}");
                }
                catch (Exception err)
                {
                    Log.Write(true, "@E74.027", $"Could not clear the webView download tile cache. {err.Message}");
                }
            }
        }

        /// <summary>
        /// Polls every 3 s while ClassInternet reports no connection, showing a short notice each
        /// round, and returns when the connection is back or either window is stopping; a
        /// main-window stop is copied into ShouldTerminate so the download ends too.
        /// </summary>
        private async Task WaitForInternet()
        {
            while (!ClassInternet.IsConnected && !ShouldTerminate && !MainWindow.Object.ShouldTerminate)
            {
                MainWindow.Object.SetActivityNotification($"Waiting for the Internet. To exit, press the escape [Esc] key.", MainWindow.ActivityType.ShortDuration);
                await ClassGlobal.Delay("@D74.028", 3000);
            }
            if (MainWindow.Object.ShouldTerminate)
            {
                ShouldTerminate = true;
            }
        }

        /// <summary>
        /// Fetches one tile into dstfile and returns once its navigation has been completed and
        /// handled; retries only changes the status text. An existing file returns true at once.
        /// Calls are serialized through IsDownloadBusy and an empty Navigating map. The file is
        /// written by the NavigationCompleted handler, which keeps the id in Navigating until the
        /// snapshot is saved. Returns false only on a stop or a setup failure; a 404 or a capture
        /// error still returns true, with TileNotFound set or the file absent.
        /// </summary>
        public async Task<bool> DownloadTile(string dstfile, int z, int x, int y, int retries)
        {
            if (string.IsNullOrWhiteSpace(dstfile))
            {
                return false;
            }

            if (File.Exists(dstfile))
            {
                tbStatus.Text = $"Tile: {z}z {x}x {y}y exists";
                return true;
            }

            // Waits 100 ms at a time for another call to finish; a stop during the wait ends this
            // call.
            while (IsDownloadBusy && !ShouldTerminate)
            {
                await ClassGlobal.Delay("@D74.029", 100);
            }
            if (ShouldTerminate)
            {
                IsDownloadBusy = false;
                return false;
            }

            // Also waits for any navigation still in progress, such as a version-check page,
            // before the shared fields below are overwritten.
            while (Navigating.Count > 0 && !ShouldTerminate)
            {
                await ClassGlobal.Delay("@D74.030", 30);
            }
            if (ShouldTerminate)
            {
                return false;
            }

            // From here this call owns the view: TileNotFound, dstFile and tile are the values the
            // completion handler reads.
            TileNotFound = false;
            IsDownloadBusy = true;
            dstFile = dstfile;

            // Checked again because the file may have appeared during the waits.
            if (File.Exists(dstFile))
            {
                IsDownloadBusy = false;
                return true;
            }

            // For example, z 12, x 1205, y 1539 gives 12\1205\1539.
            tile = $"{z}\\{x}\\{y}";

            if (string.IsNullOrWhiteSpace(dstFile))
            {
                Log.Write("Could not download the tiles. Undefined destination file.");
                IsDownloadBusy = false;
                ShouldTerminate = true;
                return false;
            }

            // The address is built from the current settings, so edits in the Tiles menu and a
            // newer tile version reach the next download.
            uriSource = ClassData.GetTileURL();
            tileVersion = ClassData.TileVersion;
            servers = ClassData.GetTileServers().Split(' ');

            if (servers is null || servers.Length == 0)
            {
                Log.Write("Could not download the tiles. Undefined server list.");
                IsDownloadBusy = false;
                ShouldTerminate = true;
                return false;
            }

            string server;

            // With several servers they are used in turn; serverIndex wraps to 0 after the last
            // one, e.g. four servers give 0, 1, 2, 3, 0, and a shortened list wraps at once.
            if (servers.Length == 1)
            {
                server = servers[0].Trim();
            }
            else
            {
                server = servers[serverIndex % servers.Length].Trim();
            }
            if (servers.Length <= ++serverIndex)
            {
                serverIndex = 0;
            }

            if (string.IsNullOrWhiteSpace(uriSource))
            {
                Log.Write("Could not download the tiles. Undefined tile source 'URI'.");
                IsDownloadBusy = false;
                ShouldTerminate = true;
                return false;
            }

            string src;
            try
            {
                src = uriSource;
                // For example, server "1", version "120" and tile 12/1205/1539 fill each matching
                // placeholder; a null tileVersion becomes an empty string, and text without
                // placeholders stays as it is.
                src = src.Replace("{S}", server, true, null);
                src = src.Replace("{V}", tileVersion ?? "", StringComparison.InvariantCultureIgnoreCase);
                src = src.Replace("{X}", $"{x}", StringComparison.InvariantCultureIgnoreCase);
                src = src.Replace("{Y}", $"{y}", StringComparison.InvariantCultureIgnoreCase);
                src = src.Replace("{Z}", $"{z}", StringComparison.InvariantCultureIgnoreCase);
            }
            catch (Exception err)
            {
                // Any failure while building the address stops the whole run, not only this tile.
                Log.Write(
                    "Could not download the tiles. Invalid 'URI' format: '" + uriSource + "'\r\n" +
                    $"tile version '{tileVersion}', server '{server}', tile '{z}Z', {x}X, {y}Y.\r\n" +
                    err.Message);

                IsDownloadBusy = false;
                ShouldTerminate = true;
                return false;
            }

            // Browsing data is cleared and caching turned off before every request, so the view
            // does not answer it from what earlier tiles left behind.
            await ClearWebViewCache();

            string text;
            if (retries > 0)
            {
                text = $"Tile: {z}z {x}x {y}y download retry {retries}";
            }
            else
            {
                text = $"Tile: {z}z {x}x {y}y download";
            }
            tbStatus.Text = text;

            // A false from DownloadCountShow is treated as a request to stop.
            if (!MainWindow.Object.DownloadCountShow())
            {
                ShouldTerminate = true;
                IsDownloadBusy = false;
                return false;
            }
            MainWindow.Object.SetActivityNotification($"Downloading: {z}z {x}x {y}y", MainWindow.ActivityType.ShortDuration);

            // Requests are counted only when one is about to be sent; existing files and setup
            // failures are not counted.
            TotalTileRequests++;
            RecentTileRequests++;
            CurrentTileRequests++;

            try
            {
                // Setting Source starts the navigation; the saving and error handling happen in
                // the event handlers.
                webView.Source = new Uri(src);
            }
            catch (Exception err)
            {
                Log.Write(true, "@E74.031", $"Could not download the tile. {err.Message}");
                IsDownloadBusy = false;
                ShouldTerminate = true;
                return false;
            }

            try
            {
                // First waits, at most 100 polls of 50 ms, until NavigationStarting records the
                // request, then until the completion handler removes it; without the first loop
                // the second could end before the navigation starts.
                for (int i = 0; i < 100 && Navigating.Count == 0 && !ShouldTerminate; i++)
                {
                    await ClassGlobal.Delay("@D74.032", 50);
                }

                // This wait has no upper bound: it lasts until the completion handler has
                // finished, including its capture retries, or a stop is set.
                while (Navigating.Count > 0 && !ShouldTerminate)
                {
                    await ClassGlobal.Delay("@D74.033", 30);
                }
            }
            catch (Exception err)
            {
                // A failure while waiting counts as an error; the download goes on unless the
                // count display returns false.
                TotalTileErrors++;
                CurrentTileErrors++;
                Log.Write(true, "@E74.034", $"WndWebView: {err.Message}");
                if (!MainWindow.Object.DownloadCountShow())
                {
                    ShouldTerminate = true;
                    IsDownloadBusy = false;
                    return false;
                }
            }

            // Clears the activity text shown during the download.
            MainWindow.Object.SetActivityNotification("", MainWindow.ActivityType.ShortDuration);

            if (ShouldTerminate)
            {
                IsDownloadBusy = false;
                return false;
            }

            if (ShouldTerminate)
            {
                tbStatus.Text = "Download terminated";
                MainWindow.Object.SetStatus("Download terminated.");
            }

            IsDownloadBusy = false;

            if (ShouldTerminate)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Once Window_Loaded has set IsReady, checks the settings, cache folder and connection,
        /// runs a tile-version check at zoom tz around tile tx, ty, and closes the window. Returns
        /// true when the check succeeded or the cache folder does not exist, and false in every
        /// other case; before IsReady it returns false and does nothing.
        /// </summary>
        public async Task<bool> FormLoad(byte tz, double tx, double ty)
        {
            if (IsReady)
            {
                string title = "Could not check for the latest tile version";
                bool checkEnded = false;

                tileCacheFolder = ClassData.GetTileCacheFolder();

                // Kept to report afterwards whether the check changed the version.
                string oldVersion = ClassData.TileVersion;
                tileVersion = ClassData.TileVersion;
                serverList = ClassData.GetTileServers();
                uriFormat = ClassData.GetTileURL();

                MainWindow.Object.SetStatus("ready");

                if (string.IsNullOrWhiteSpace(tileCacheFolder))
                {
                    _ = MB.Yes(this, "The Tile-Cache folder is undefined.", title);
                }
                else if (!Directory.Exists(tileCacheFolder))
                {
                    _ = MB.Yes(this, "Could not find the Tile-Cache folder:\r\n\r\n" +
                        $"'{tileCacheFolder}'.", title);
                    // Close is cancelled by Window_Closing, which stores the position and moves
                    // the window off screen, so this instance stays usable for downloads.
                    Close();
                    return true;
                }
                else if (string.IsNullOrWhiteSpace(serverList))
                {
                    _ = MB.Yes(this, "The tile server list is undefined.", title);
                }
                else if (string.IsNullOrWhiteSpace(tileVersion))
                {
                    _ = MB.Yes(this, "The tile tile version is undefined.", title);
                }
                else if (string.IsNullOrWhiteSpace(uriFormat))
                {
                    _ = MB.Yes(this, "The tile URL format is undefined.", title);
                }
                else if (!await ClassInternet.ConnectionExists())
                {
                    Log.Write("The Internet is not connected.\r\nExit.\r\n");
                    _ = MB.Yes(this, "The Internet is not connected.", title);
                }
                else
                {
                    try
                    {
                        Cursor = Cursors.Wait;

                        // tx and ty are truncated to whole tile numbers, e.g. 1205.8 becomes 1205.
                        if (!await CheckTileVersion(serverList, tileVersion, tz, (int)tx, (int)ty, uriFormat))
                        {
                            Cursor = Cursors.Arrow;
                        }
                        else
                        {
                            Cursor = Cursors.Arrow;

                            // CheckTileVersion stores any new version through ClassData, so
                            // comparing with oldVersion tells a confirmed version from a changed
                            // one.
                            string newVersion = ClassData.TileVersion.Trim();
                            if (oldVersion == newVersion)
                            {
                                string text = $"The tile version '{oldVersion}' has not changed.";

                                try
                                {
                                    MainWindow.Object.SetStatus(text);
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                MainWindow.Object.SetStatus($"Tile version changed: Old: {oldVersion}. New {newVersion}");
                            }

                            checkEnded = true;
                        }
                    }
                    catch (Exception err)
                    {
                        Cursor = Cursors.Arrow;
                        Log.Write(title + $"\r\nExit.\r\n");
                        _ = MB.Yes(this, err.Message, title);
                    }
                }

                if (checkEnded)
                {
                    Close();
                    return true;
                }

                MainWindow.Object.SetStatus("Tile version check failed.");
                Close();
                return false;
            }

            return false;
        }

        /// <summary>
        /// Logs the running totals in one line labelled with zoom tz, only when at least one total
        /// is nonzero, e.g. "Z 14: requests 20, downloads 18, not found 2, bads 0, errors 0."; the
        /// Current counters are not included.
        /// </summary>
        public void RecordDownloadCounts(byte tz)
        {
            if (TotalTileRequests > 0 ||
                TotalTileDownloads > 0 ||
                TotalTilesNotFound > 0 ||
                TotalTileErrors > 0 ||
                TotalTileBads > 0)
            {
                string text =
                    $"Z {tz}: requests {TotalTileRequests}, downloads {TotalTileDownloads}, not found {TotalTilesNotFound}, bads {TotalTileBads}, errors {TotalTileErrors}.";
                RecordDownload(text);
            }
        }

        public void RecordDownload(string text)
        {
            Log.Write(text);
        }

        /// <summary>
        /// Stores the on-screen position that ShowWindow later restores; nothing is persisted until
        /// Window_Closing calls Save.
        /// </summary>
        public void SetShow(double x, double y)
        {
            DefaultSettings.ShowTop = y;
            DefaultSettings.ShowLeft = x;
        }

        /// <summary>
        /// Resets only the Current counters; the totals and RecentTileRequests keep their values.
        /// </summary>
        public void ClearDownloadCounts()
        {
            CurrentTileDownloads = 0;

            CurrentTilesNotFound = 0;

            CurrentTileRequests = 0;

            CurrentTileErrors = 0;

            CurrentTileBads = 0;
        }

        /// <summary>
        /// True when the control exists and its core has been created, which holds after
        /// initialization and before WndWebView_Closed; an exception while reading the core is
        /// logged and gives false.
        /// </summary>
        public bool CanDownloadNow()
        {
            if (webView is not null)
            {
                try
                {
                    if (webView.CoreWebView2 is not null)
                    {
                        return true;
                    }
                }
                catch (Exception err)
                {
                    Log.Write(true, "@E74.035", $"CanDownloadNow: {err.Message}");
                }
            }

            return false;
        }

        /// <summary>
        /// Brings the window back on screen at the stored show position; the rest of the code keeps
        /// it at negative coordinates.
        /// </summary>
        public void ShowWindow()
        {
            Top = DefaultSettings.ShowTop;
            Left = DefaultSettings.ShowLeft;
        }

        /// <summary>
        /// Hooks the navigation, content, message and process-failure handlers once the core
        /// exists; a failed start is logged and stops all downloads. The event is ignored once a
        /// stop is set.
        /// </summary>
        private void CoreWebView2_InitializationCompleted(object _, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (ShouldTerminate) return;

            if (e.IsSuccess)
            {
                if (webView.CoreWebView2 is not null)
                {
                    webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                    webView.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
                    webView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
                    webView.CoreWebView2.ContentLoading += CoreWebView2_ContentLoading;
                    webView.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
                }
            }
            else
            {
                Log.Write(true, "@E74.036", $"Could not initialize CoreWebView2. {e.InitializationException.Message}");
                ShouldTerminate = true;
            }
        }

        /// <summary>
        /// Finishes each tracked navigation. On success with a destination file, it creates the
        /// folder and saves a PNG snapshot of the rendered view into the file, retrying a bad tile
        /// and a timed-out capture for up to five tries each. On failure, IsTerminationError
        /// classifies the error. Every path ends in EndNavigation, which releases the polling in
        /// DownloadTile and CheckTileVersion.
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object? _, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Blank-page completions are ignored; those pages were never added to Navigating.
            if (IsBlank) return;

            if (busyWait)
            {
                while (busyWait && !ShouldTerminate)
                {
                    await ClassGlobal.Delay("@D74.037", 100);
                }
                if (ShouldTerminate)
                {
                    EndNavigation(e.NavigationId);
                    return;
                }
            }

            try
            {
                if (e.IsSuccess)
                {
                    // An empty destination, as in a version check, clears all tracked navigations
                    // so the waiting loop ends while the page stays loaded for ExecuteScriptAsync.
                    if (string.IsNullOrWhiteSpace(dstFile))
                    {
                        Navigating.Clear();
                    }
                    else if (!File.Exists(dstFile))
                    {
                        string folder = Path.GetDirectoryName(dstFile);
                        try
                        {
                            ClassGlobal.CreateDirectory(folder);
                        }
                        catch (Exception err)
                        {
                            Log.Write($"CoreWebView2_NavigationCompleted: {err.Message}\r\n\r\n'{folder}'");
                            ShouldTerminate = true;
                            Navigating.Clear();
                            EndNavigation(e.NavigationId);
                            return;
                        }

                        if (webView.CoreWebView2 is null)
                        {
                            busyWait = false;
                            Navigating.Clear();
                            ShouldTerminate = true;
                            throw new Exception("webView.CoreWebView2 is undefined.");
                        }

                        int downloadRetries = 0;
                        int timeoutRetries = 0;
                        // Capture timeout in milliseconds, raised after each timed-out try.
                        int timeout = 999;
                        bool busy = false;

                        while (true)
                        {
                            if (busy)
                            {
                                while (busy && !ShouldTerminate)
                                {
                                    await ClassGlobal.Delay("@D74.038", 100);
                                }
                                if (ShouldTerminate)
                                {
                                    break;
                                }
                            }

                            busy = true;
                            // Start time of this try, used for the elapsed time after a timeout.
                            DateTime dt = DateTime.Now;

                            // File.Create replaces any earlier attempt, and the using stream is
                            // disposed when the loop goes round again.
                            try
                            {
                                using FileStream imageStream = File.Create(dstFile, 4096, FileOptions.SequentialScan);

                                try
                                {
                                    // Waits up to 5 s for ContentLoading to report a non-error
                                    // page; the capture goes ahead after the wait whether or not
                                    // that report came.
                                    if (!contentLoading && !ShouldTerminate)
                                    {
                                        double seconds = 0;
                                        DateTime loadingStart = DateTime.Now;
                                        while (!contentLoading && !ShouldTerminate && ((seconds = (DateTime.Now - loadingStart).TotalSeconds) < 5))
                                        {
                                            await ClassGlobal.DelayFor("@D74.039", 50);
                                        }
                                    }
                                    // The capture is bounded by a timeout in milliseconds; WaitAsync
                                    // throws TimeoutException when it expires, which the retry
                                    // branch below handles.
                                    await webView.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, imageStream).WaitAsync(TimeSpan.FromMilliseconds(timeout));
                                    await ClassGlobal.Delay("@D74.040", 100);
                                    // The stream is closed before the redraw and the bad-tile
                                    // check receive the file.
                                    try { imageStream.Close(); } catch { }

                                    await MainWindow.Object.RedrawAllAsync();

                                    // Counted as downloaded even when the check below then finds
                                    // the tile bad.
                                    CurrentTileDownloads++;
                                    TotalTileDownloads++;
                                    busy = false;

                                    await ClassGlobal.Delay("@D74.041", 50);
                                    try
                                    {
                                        // A bad tile that IsBadTileDeleted reports as removed is
                                        // captured again from the same page, up to five captures
                                        // in all; a bad tile that stays, or the fifth bad one,
                                        // ends the loop as it is, and errors from these checks are
                                        // ignored.
                                        if (MainWindow.IsBadTile(dstFile, tile))
                                        {
                                            TotalTileBads++;
                                            CurrentTileBads++;
                                            await ClassGlobal.Delay("@D74.042", 500);
                                            if (MainWindow.IsBadTileDeleted(tile, dstFile))
                                            {
                                                if (++downloadRetries < 5) continue;
                                            }
                                        }
                                    }
                                    catch { }
                                    break;
                                }
                                catch (TimeoutException)
                                {
                                    // Removes the partial file; tries 1 to 4 wait 500 ms and
                                    // retry, and the fifth counts an error and gives up on this
                                    // tile.
                                    busy = false;
                                    try { imageStream.Close(); } catch { }
                                    try { File.Delete(dstFile); } catch { }

                                    double msRetry = (DateTime.Now - dt).TotalMilliseconds;
                                    string time = $"{msRetry} ms";

                                    if (++timeoutRetries < 5)
                                    {
                                        // For example, a try that ran 1500.2 ms gives ms 1501, so
                                        // the next timeout is 1501; after a 999.6 ms try, ms is
                                        // 1000, and ++timeout alone gives 1000.
                                        int ms = (int)Math.Ceiling(msRetry);
                                        // The timeout starts at 999 and is raised to the elapsed
                                        // milliseconds of the failed try when that is larger, and
                                        // it is used as milliseconds in the TimeSpan above.
                                        if (++timeout < ms)
                                        {
                                            timeout = ms;
                                        }
                                        await ClassGlobal.Delay("@D74.043", 500);
                                        continue;
                                    }

                                    TotalTileErrors++;
                                    CurrentTileErrors++;
                                    MainWindow.Object.DownloadCountShow();

                                    Log.Write(true, "@E74.044", $"WndDownloadTile: Download timed-out after {time} '{dstFile}'");

                                    MainWindow.Object.SetStatus("");

                                    break;
                                }

                            }
                            catch (Exception err)
                            {
                                // Any other failure while creating or capturing the file deletes
                                // it, counts an error and ends the work on this tile.
                                busy = false;
                                try { File.Delete(dstFile); } catch { }

                                TotalTileErrors++;
                                CurrentTileErrors++;
                                MainWindow.Object.DownloadCountShow();

                                Log.Write(true, "@E74.045", $"WndDownloadTile: {err.Message} '{dstFile}'");

                                MainWindow.Object.SetStatus("");
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // A true result means a fatal status; the MB.Yes result then decides whether
                    // ShouldTerminate is cleared or set.
                    if (await IsTerminationError(e))
                    {
                        if (MB.Yes(this,
                            $"Download error: '{e.WebErrorStatus}'\r\n\r\n" +
                            $"ID = '{e.NavigationId}' '{webView.Source.AbsoluteUri}'\r\n\r\n" +
                            $"The program encountered a tile download termination level error. The server might reject additional tile downloads.\r\n\r\n" +
                            $"Do you want to try to continue downloading?",
                            "WARNING: The program encounter a tile download error"))
                        {
                            ShouldTerminate = false;
                        }
                        else
                        {
                            ShouldTerminate = true;
                        }
                    }
                    else if (e.WebErrorStatus == CoreWebView2WebErrorStatus.ConnectionAborted)
                    {
                        // A short pause after an aborted connection, which IsTerminationError
                        // treats as recoverable.
                        await ClassGlobal.Delay("@D74.046", 1000);
                    }
                }
            }
            catch (Exception err)
            {
                // Errors here, such as the missing core, are only logged; the id is still removed
                // below.
                Log.Write(true, "@E74.047",
                    $"CoreWebView2_NavigationCompleted: ID={e.NavigationId} OK={e.IsSuccess} code={e.WebErrorStatus} {err.Message}");
            }

            // Always reached after the try, so the waiting callers are released even after a
            // failure.
            EndNavigation(e.NavigationId);
        }

        /// <summary>
        /// Removes one tracked navigation if present and clears busyWait; an id that is already
        /// gone, e.g. after Navigating.Clear, only clears the flag.
        /// </summary>
        private void EndNavigation(ulong navigationId)
        {
            if (Navigating.ContainsKey(navigationId))
            {
                try
                {
                    Navigating.Remove(navigationId);
                }
                catch (Exception err)
                {
                    Log.Write(true, "@E74.048", $"CoreWebView2_NavigationCompleted @ Navigating.Remove({navigationId}) {err.Message}");
                }
            }
            busyWait = false;
        }

        /// <summary>
        /// Runs for every navigation: clears contentLoading, flags about:blank pages as blank, and
        /// the first time any other id is seen, records it with its URI and makes the control
        /// visible.
        /// </summary>
        private void CoreWebView2_NavigationStarting(object? _, CoreWebView2NavigationStartingEventArgs e)
        {
            contentLoading = false;
            if (e.Uri.ToLower().Contains("about:blank"))
            {
                IsBlank = true;
            }
            else
            {
                IsBlank = false;
                if (!Navigating.ContainsKey(e.NavigationId))
                {
                    webView.Visibility = Visibility.Visible;
                    Navigating.Add(e.NavigationId, e.Uri);
                }
            }
        }

        /// <summary>
        /// Only logs messages posted by the page; nothing else reacts to them.
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object? _, CoreWebView2WebMessageReceivedEventArgs e)
        {
            Log.Write("");
            Log.Write("WndUpdateTileVersion.CoreWebView2_WebMessageReceived:\r\n'" + e.WebMessageAsJson + "'\r\n");
        }

        /// <summary>
        /// Ignored for the blank page; for a tile page, an error page leaves contentLoading false,
        /// so the capture waits the full 5 s.
        /// </summary>
        private void CoreWebView2_ContentLoading(object? _, CoreWebView2ContentLoadingEventArgs e)
        {
            if (IsBlank) return;

            if (e.IsErrorPage)
            {
                contentLoading = false;
            }
            else
            {
                contentLoading = true;
            }
        }

        /// <summary>
        /// Logs each affected frame as "n: name, source" (or None), then stops all work and clears
        /// Navigating so the waits in DownloadTile and CheckTileVersion end at once.
        /// </summary>
        private void CoreWebView2_ProcessFailed(object? _, CoreWebView2ProcessFailedEventArgs e)
        {
            string text;
            if (e.FrameInfosForFailedProcess.Count == 0)
            {
                text = "None";
            }
            else
            {
                int i = 0;
                text = "";
                foreach (CoreWebView2FrameInfo frameInfo in e.FrameInfosForFailedProcess)
                {
                    text += $"{++i}: {frameInfo.Name}, {frameInfo.Source}\r\n";
                }
            }

            Log.Write("");
            Log.Write(
                "WndUpdateTileVersion.CoreWebView2_ProcessFailed:\r\n" +
                $"Kind '{e.ProcessFailedKind}'; Description '{e.ProcessDescription}'; Reason '{e.Reason}';\r\n" +
                "Frame info '" + text + "'\r\n"
            );
            ShouldTerminate = true;
            Navigating.Clear();
        }

        /// <summary>
        /// While ClassData.IsClassifying is set, the window is forced visible. Each time it becomes
        /// visible after loading, it is moved off screen and the web view is checked; a failed
        /// check sets the stop flag, and only when every check passes is ShouldTerminate cleared,
        /// so showing the window lifts an earlier stop.
        /// </summary>
        private void Window_VisibleChanged(object _, DependencyPropertyChangedEventArgs __)
        {
            try
            {
                if (ClassData.IsClassifying)
                {
                    Visibility = Visibility.Visible;
                }

                if (IsVisible && IsReady)
                {
                    // Negative coordinates equal to the window size place it just outside the
                    // top-left corner, e.g. an 800 x 600 window goes to left -800, top -600.
                    Top = -ActualHeight;
                    Left = -ActualWidth;

                    if (webView is null)
                    {
                        _ = MB.OK(this, "webView object is undefined.", "CHKPNT - WndWebView");
                        ShouldTerminate = true;
                        return;
                    }
                    if (IsClosed)
                    {
                        _ = MB.OK(this, "webView object is closed.", "CHKPNT - WndWebView");
                        ShouldTerminate = true;
                        return;
                    }

                    if (webView.CoreWebView2 is null)
                    {
                        _ = MB.OK(this, "webView.CoreWebView2 object is undefined.", "CHKPNT - WndWebView");
                        ShouldTerminate = true;
                        return;
                    }

                    // This check stops work when the default download dialog is open.
                    if (webView.CoreWebView2.IsDefaultDownloadDialogOpen)
                    {
                        _ = MB.OK(this, "webView.CoreWebView2.IsDefaultDownloadDialogOpen is true.",
                            "CHKPNT - WndWebView");
                        ShouldTerminate = true;
                        return;
                    }

                    if (webView.CoreWebView2.IsSuspended)
                    {
                        _ = MB.OK(this, "webView.CoreWebView2.IsSuspended is true.", "CHKPNT - WndWebView");
                        ShouldTerminate = true;
                        return;
                    }

                    ShouldTerminate = false;
                }
            }
            catch (Exception err)
            {
                Log.Write(true, "@E74.049", "WndWebView.Window_VisibleChanged: " + err.Message);
                ShouldTerminate = true;
            }
        }

        /// <summary>
        /// Restores saved settings, parks the window off screen, makes the main window its owner
        /// and initializes the web view core there; IsReady is set only after that succeeds and the
        /// not-found list is loaded, so a failure leaves FormLoad inactive.
        /// </summary>
        private async void Window_Loaded(object _, EventArgs __)
        {
            DefaultSettings.Reload();

            Top = - ActualHeight;
            Left= - ActualWidth;
            Owner = MainWindow.Object;

            try
            {
                await MainWindow.Object.InitializeWebViewCore(webView);
            }
            catch(Exception err)
            {
                Log.Write(true, "@E74.050", $"WndUpdateTileVersion.CheckTileVersion cannot check for the latest tile version. {err.Message}");
                return;
            }

            ClassTiles.LoadTilesNotFoundList();

            MainWindow.Object.SetStatus("ready");

            IsReady = true;
        }

        /// <summary>
        /// Every close request is cancelled: the position is stored and the window is moved off
        /// screen, so the web view and its counters remain for later downloads.
        /// </summary>
        private void Window_Closing(object _, CancelEventArgs e)
        {
            e.Cancel = true;

            // Only a position with top and left strictly inside the primary screen becomes the
            // show position, e.g. an off-screen left of -800 is not stored.
            if (System.Windows.Forms.Screen.PrimaryScreen is not null && Top > 0 && Top < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height)
            {
                if (Left > 0 && Left < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
                {
                    SetShow(Left, Top);
                }
            }

            // Top and Left are saved whatever they are, off-screen values included.
            DefaultSettings.Left = Left;
            DefaultSettings.Top = Top;
            DefaultSettings.Save();

            Left = -ActualWidth;
            Top = -ActualHeight;
        }
    }
}
