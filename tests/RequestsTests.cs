/*
 * Boots the main scene against a local request server whose requests.json each test seeds. The
 * tests then drive the request window, DJ settings, the DJ panel and the listener's own-requests
 * list through AppRun commands. Other clients are imitated by posting forms straight to the
 * server, and results are read back both from the UI rows and from the stored JSON file. The chat
 * config, the DJ authorisation and the request list arrive asynchronously, so Ready or Until must
 * poll frames before they are checked.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;

namespace Tests
{
    /// <summary>Song requests: the request window and form, DJ login, the DJ's and the listener's queues, status popups and polling.</summary>
    public class RequestsTests
    {
        private const string Window = "Canvas/Layouts/Classic/RequestWindow/";
        private const string Dj = "Canvas/DJ/Panel/";
        private const string Mine = "Canvas/MyRequests/";
        /// <summary>
        /// One client is shared by all tests for the form posts.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Boots to the main scene as the named profile (none when null), with that DJ password saved, and
        /// the server holding the given requests "requester|DJ|status|song[|reject reason]" (ids from 1).
        /// </summary>
        private static AppRun Boot(string name, string password = null, params string[] requests)
        {
            // Without a name no PlayerPrefs are seeded at all. With a name the profile is marked
            // created, and a password also sets the saved-password flag.
            string prefs = name == null ? null
                : "{\"USERNAME\":\"" + name + "\",\"PROFILE_CREATED\":1" + (password == null ? "" : ",\"DJ_PASSWORD\":\"" + password + "\",\"DJ_PASSWORD_SAVED\":1") + "}";
            return Main(prefs, s =>
            {
                // Each spec is split on '|' and becomes a JSON record whose id is its 1-based
                // position. Recipient and greeting are fixed as "you" and "hello", and a missing
                // fifth field leaves the reject reason empty.
                var list = new JsonArray(requests.Select((r, i) => r.Split('|')).Select((f, i) => (JsonNode)new JsonObject
                {
                    ["id"] = i + 1, ["requester"] = f[0], ["targetDJ"] = f[1], ["status"] = f[2], ["song"] = f[3],
                    ["recipient"] = "you", ["greeting"] = "hello", ["rejectReason"] = f.Length > 4 ? f[4] : ""
                }).ToArray());
                // nextId is set one past the last seeded id, so the server's next id follows the
                // seeded ones.
                File.WriteAllText(Path.Combine(s.ServerDataDir, "requests", "requests.json"),
                    new JsonObject { ["version"] = 1, ["nextId"] = requests.Length + 1, ["requests"] = list }.ToJsonString());
            }, true, 0f);
        }

        /// <summary>Runs until the chat config, the DJ authorisation and the first request list have arrived.</summary>
        private static void Ready()
            => AppRun.Until(() => RequestManager.Instance.GetChatConfig() != null && DJAuthorizationManager.Instance.IsLoaded && Logged("STATUS CHECK"));

        /// <summary>
        /// Tests read the server's own store here, so checks see what the server kept and not what
        /// the app shows.
        /// </summary>
        private static string Store(AppRun run) => Path.Combine(run.Settings.ServerDataDir, "requests", "requests.json");

        /// <summary>
        /// Returns the requests array of the store as it is on disk at the moment of the call.
        /// </summary>
        private static JsonArray Stored(AppRun run)
            => JsonNode.Parse(File.ReadAllText(Store(run)))["requests"].AsArray();

        /// <summary>What another client does: a form post to the request server.</summary>
        private static void Post(AppRun run, string path, string form)
            => Http.PostAsync(run.Settings.ServerUrl + path, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.EnsureSuccessStatusCode();

        /// <summary>
        /// Returns the row components under the panel's Queue child, in hierarchy order.
        /// </summary>
        private static RequestItemUI[] Rows(string queue) => Find(queue + "Queue").GetComponentsInChildren<RequestItemUI>();

        /// <summary>
        /// For example, two pending rows give "One:Pending,Two:Pending", and an empty queue gives
        /// "".
        /// </summary>
        private static string Songs(string queue) => string.Join(",", Rows(queue).Select(r => r.GetRequest().song + ":" + r.GetRequest().status));

        /// <summary>
        /// Returns the names of the listed buttons that are interactable, joined by spaces, for
        /// example "Accept Reject Delete".
        /// </summary>
        private static string Enabled(string panel, params string[] buttons) => string.Join(" ", buttons.Where(b => Get<Button>(panel + b).interactable));

        private static void Until(Func<bool> condition, string what) => AppRun.Until(condition, what, 8);

        [Fact]
        public void RequestWindow_AsksForAProfile_ThenFadesInForTheCurrentLayoutHidingItsButton_AndCloses()
        {
            using AppRun run = Boot(null);
            Host.Run(1f);
            // Without a profile, the request button only shows the popup message and leaves the
            // window closed.
            run.Do("click Canvas/Layouts/Classic/RequestButton");
            Until(() => Logged("SHOW MESSAGE = Please create a profile first."), "profile popup");
            Assert.False(Find(Window).activeSelf);

            run.Do("type Canvas/Profile/Login/Name Anna");
            run.Do("click Canvas/Profile/Login/Create");
            run.Run("click Canvas/Layouts/Classic/RequestButton");
            // 0.1 s after the click, the window is part way through its fade-in and the request
            // button is hidden.
            Host.Run(0.1f);
            Assert.InRange(Get<CanvasGroup>(Window).alpha, 0.1f, 0.9f);
            Assert.False(Find("Canvas/Layouts/Classic/RequestButton").activeSelf);
            Host.Run(0.3f);
            Assert.Equal(1f, Get<CanvasGroup>(Window).alpha);
            // Closing fades the window out. After 0.4 s the window is off and the button is back.
            run.Do("click " + Window + "Close");
            Host.Run(0.4f);
            Assert.True(!Find(Window).activeSelf && Find("Canvas/Layouts/Classic/RequestButton").activeSelf);

            // After switching to the next layout, the Neon layout's own window opens and the
            // Classic one stays closed.
            run.Do("click Canvas/Layouts/Classic/Next");
            Host.Run(1f);
            run.Do("click Canvas/Layouts/Neon/RequestButton");
            Host.Run(0.5f);
            Assert.True(Find("Canvas/Layouts/Neon/RequestWindow").activeSelf && !Find(Window).activeSelf);
        }

        [Fact]
        public void Form_OpenBeforeTheConfigArrived_ListsTheDJs_AndSubmitSendsTheRequestAsTheProfile()
        {
            using AppRun run = Boot("Anna");
            // The window is activated directly, before any Ready, so the DJ dropdown has to fill
            // once the config arrives later.
            Find(Window).SetActive(true);
            Until(() => Get<TMP_Dropdown>(Window + "DJ").options.Count == 2, "the DJ list never filled");

            run.Do("type " + Window + "Song Song One");
            run.Do("type " + Window + "Recipient my sister");
            run.Do("type " + Window + "Greeting Happy birthday");
            run.Do("type " + Window + "Comment loud");
            // Option 1 is the DJ that the stored request then names as DJ Max.
            run.Do("pick " + Window + "DJ 1");
            run.Do("click " + Window + "Submit");
            // Submitting empties the song and greeting fields.
            Assert.Equal("", Get<TMP_InputField>(Window + "Song").text + Get<TMP_InputField>(Window + "Greeting").text);
            Until(() => Songs(Mine) == "Song One:Pending", "the list did not refresh");
            // The stored record carries the form values, the profile name as requester, status
            // Pending and a non-empty creation time.
            JsonNode r = Stored(run)[0];
            Assert.Equal("1 Anna DJ Max my sister Song One Happy birthday loud DJ Max Pending",
                string.Join(" ", new[] { "id", "requester", "targetDJ", "recipient", "song", "greeting", "comment", "djName", "status" }.Select(k => r[k].ToString())));
            Assert.NotEqual("", (string)r["createdAt"]);
            // Each submitted request counts once in the saved statistics.
            Assert.Equal(1, PlayerPrefs.GetInt("STAT_SongRequests"));

            // The server fails to store the next one: the loss is reported.
            File.WriteAllText(Store(run), File.ReadAllText(Store(run)).Replace("\"nextId\"", "\"next\""));
            run.Do("type " + Window + "Song Song Two");
            run.Do("click " + Window + "Submit");
            // The app logs the HTTP 500 that the server then returns.
            Until(() => Logged("Error: HTTP/1.1 500"), "the failed add was not reported");
        }

        [Fact]
        public void DJLogin_AuthorisesOnNameAndPassword_ShowsThePanel_IsShownAtTheNextStart_AndIsForgotten()
        {
            using AppRun run = Boot("dj max");
            // Ready runs first, so the authorisation data is loaded before a password is tried.
            Ready();
            // The first password is wrong: a not-authorised message is logged and the DJ panel
            // stays hidden.
            run.Do("type Canvas/DJSettings/Password nova123");
            run.Do("toggle Canvas/DJSettings/SavePassword");
            run.Do("click Canvas/DJSettings/Save");
            Host.Run(0.1f);
            Assert.True(Logged("Keine DJ Autorisierung für dj max") && !Find(Dj).activeSelf);
            // The second password authorises the profile and opens the panel.
            run.Do("type Canvas/DJSettings/Password max456");
            run.Do("click Canvas/DJSettings/Save");
            Host.Run(0.1f);
            Assert.True(Logged("DJ autorisiert: dj max") && Find(Dj).activeSelf);

            // Because the password was saved, after a restart the profile is authorised without
            // input and the field is refilled.
            run.RestartToMain(0f);
            Ready();
            Host.Run(0.1f);
            Assert.True(DJAuthorizationManager.Instance.IsAuthorized && Find(Dj).activeSelf);
            Assert.Equal("max456", Get<TMP_InputField>("Canvas/DJSettings/Password").text);

            // Turning saving off and saving again drops the authorisation, deletes the stored
            // password and empties the field.
            run.Do("toggle Canvas/DJSettings/SavePassword");
            run.Do("click Canvas/DJSettings/Save");
            Host.Run(0.1f);
            Assert.True(!DJAuthorizationManager.Instance.IsAuthorized && !Find(Dj).activeSelf);
            Assert.True(!PlayerPrefs.HasKey("DJ_PASSWORD") && Get<TMP_InputField>("Canvas/DJSettings/Password").text == "");
        }

        [Fact]
        public void DJQueue_ListsTheOpenRequests_AndAcceptPlayingPlayedRejectDeleteReachTheServer()
        {
            using AppRun run = Boot("dj max", "max456", "Anna|DJ Max|Pending|One", "Ben|DJ Max|Pending|Two", "Cleo|DJ Max|Pending|Three",
                "Ben|DJ Max|Played|Old", "Ben|DJ Max|Rejected|Bad", "Ben|DJ Nova|Pending|Other");
            Ready();
            // Only DJ Max's pending requests (One, Two, Three) are listed. The played and rejected
            // entries and DJ Nova's request stay out.
            Until(() => Songs(Dj) == "One:Pending,Two:Pending,Three:Pending", "queue: " + Songs(Dj));
            string[] all = { "Accept", "Reject", "Playing", "Played", "Delete" };

            // Selects the row at Queue/RequestItem(Clone), types a reason when rejecting, presses
            // the button, then waits until the queue reads as expected.
            void Act(string button, string expected)
            {
                run.Do("click " + Dj + "Queue/RequestItem(Clone)");
                if (button == "Reject")
                {
                    run.Do("type " + Dj + "RejectReasonInput too slow");
                }
                run.Do("click " + Dj + button);
                Until(() => Songs(Dj) == expected, button + " -> " + Songs(Dj));
            }

            run.Do("click " + Dj + "Queue/RequestItem(Clone)");
            // Selecting a row fills the detail texts from that request.
            Assert.Equal("One Anna you hello Pending", string.Join(" ", new[] { "Song", "Requester", "Recipient", "Greeting", "Status" }.Select(t => Text(Dj + t + "Text"))));
            // A pending request allows Accept, Reject and Delete. Once it is accepted, only
            // Playing and Delete are allowed.
            Assert.Equal("Accept Reject Delete", Enabled(Dj, all));
            Act("Accept", "One:Accepted,Two:Pending,Three:Pending");
            // An accepted row is tinted green.
            Assert.Equal(Color.green, Rows(Dj)[0].GetComponent<Image>().color);
            run.Do("click " + Dj + "Queue/RequestItem(Clone)");
            Assert.Equal("Playing Delete", Enabled(Dj, all));
            Act("Playing", "One:Playing,Two:Pending,Three:Pending");
            // Played removes the request from the queue. Reject then takes Two with the typed
            // reason, and Delete removes Three.
            Act("Played", "Two:Pending,Three:Pending");
            Act("Reject", "Three:Pending");
            Act("Delete", "");
            // The store keeps ids 1 and 2 with their new status and reason, drops id 3, and leaves
            // the untouched ids 4 to 6 as seeded.
            Assert.Equal("1:Played: 2:Rejected:too slow 4:Played: 5:Rejected: 6:Pending:",
                string.Join(" ", Stored(run).Select(r => r["id"] + ":" + r["status"] + ":" + r["rejectReason"])));
        }

        [Fact]
        public void MyRequests_ShowTheOwnRequestsWithDetails_DeleteWhenAllowed_RefreshAndClear()
        {
            using AppRun run = Boot("Anna", null, "Anna|DJ Max|Pending|A", "Anna|DJ Max|Accepted|B", "Anna|DJ Nova|Rejected|C|too slow",
                "Anna|DJ Nova|Played|D", "Ben|DJ Max|Pending|E");
            Ready();
            // Anna has four of the five requests, and Ben's E is not listed.
            Until(() => Rows(Mine).Length == 4, "my requests");
            // Selects each row by invoking its click and records whether Delete is enabled. Only
            // the accepted B cannot be deleted.
            Assert.Equal("A:1 B:0 C:1 D:1", string.Join(" ", Rows(Mine).Select(r =>
            {
                r.GetComponent<Button>().onClick.Invoke();
                return Text(Mine + "SongText") + ":" + (Get<Button>(Mine + "Delete").interactable ? 1 : 0);
            })));
            // The third row is C, the rejected one, so its reason, DJ and status appear.
            Rows(Mine)[2].GetComponent<Button>().onClick.Invoke();
            Assert.Equal("too slow DJ Nova Rejected", Text(Mine + "RejectReasonText") + " " + Text(Mine + "DjText") + " " + Text(Mine + "StatusText"));
            run.Do("click " + Mine + "Delete");
            // Deleting C removes it from the list and from the store, which drops from five
            // records to four.
            Until(() => Songs(Mine) == "A:Pending,B:Accepted,D:Played" && Stored(run).Count == 4, "delete");

            // Another client sets B to Playing, and the list shows this only after Refresh.
            Post(run, "/requests/update", "id=2&status=Playing&rejectReason=");
            run.Do("click " + Mine + "Refresh");
            Until(() => Songs(Mine) == "A:Pending,B:Playing,D:Played", "refresh");
            run.Do("click " + Mine + "Queue/RequestItem(Clone)");
            // Clearing the selection empties the details and disables Delete again.
            run.Do("click " + Mine + "ClearSelection");
            Assert.True(Text(Mine + "SongText") == "" && !Get<Button>(Mine + "Delete").interactable);
        }

        [Fact]
        public void StatusNews_PopUpForTheRequester_AndThePlayingNewsForEveryListener()
        {
            using AppRun run = Boot("Anna", null, "Anna|DJ Max|Pending|One", "Anna|DJ Max|Pending|Two", "Ben|DJ Max|Pending|Three");
            Ready();
            // Ben's acceptance comes first and must not reach Anna, since the last assertion
            // allows only one accepted message in the log.
            Post(run, "/requests/update", "id=3&status=Accepted&rejectReason=");
            Post(run, "/requests/update", "id=1&status=Accepted&rejectReason=");
            Until(() => Logged("SHOW MESSAGE = ✔ Your request was accepted."), "accepted");
            // When her request plays, Anna gets her own notice and also the news every listener
            // gets, with requester, song and greeting.
            Post(run, "/requests/update", "id=1&status=Playing&rejectReason=");
            Until(() => Logged("SHOW MESSAGE = Your request \"One\" is playing now."), "playing");
            Until(() => Logged("SHOW MESSAGE = Anna requests \"One\" for you.\nGreeting: hello"), "news of the own request");
            Post(run, "/requests/update", "id=2&status=Rejected&rejectReason=too slow");
            // Ben's request playing brings the listener news to Anna as well.
            Post(run, "/requests/update", "id=3&status=Playing&rejectReason=");
            Until(() => Logged("SHOW MESSAGE = Your request was rejected: too slow"), "rejected");
            Until(() => Logged("SHOW MESSAGE = Ben requests \"Three\" for you.\nGreeting: hello"), "news of another's request");
            Assert.Single(Host.Log, l => l.Contains("Your request was accepted."));
        }

        [Fact]
        public void Polling_BringsAnotherClientsChangeIntoTheLists()
        {
            using AppRun run = Boot("DJ Max", "max456");
            Ready();
            // Waits for the DJ panel, which shows once the saved password authorises the profile.
            Until(() => Find(Dj).activeSelf, "panel");
            // An error page in place of the version for a while: polling goes on.
            string store = File.ReadAllText(Store(run));
            File.WriteAllText(Store(run), "<html>Server error</html>");
            // Polling runs for 5 s against the broken store, and afterwards the saved content is
            // put back.
            Host.Run(5f);
            File.WriteAllText(Store(run), store);
            // The new request is added by another client, so it can reach the DJ queue only
            // through polling.
            Post(run, "/requests/add", "requester=Ben&targetDJ=DJ Max&recipient=all&song=New&greeting=&comment=&djName=DJ Max");
            Until(() => Songs(Dj) == "New:Pending", "polling");
            Assert.True(Logged("REQUEST POLLING -> REFRESH"));
        }
    }
}
