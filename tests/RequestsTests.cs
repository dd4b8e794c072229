using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Start;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Song requests: the request window and form, DJ login, the DJ's and the listener's queues, status popups and polling.</summary>
    public class RequestsTests
    {
        private const string Window = "Canvas/Layouts/Classic/RequestWindow/";
        private const string Dj = "Canvas/DJ/Panel/";
        private const string Mine = "Canvas/MyRequests/";
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Boots to the main scene as the named profile (none when null), with that DJ password saved, and
        /// the server holding the given requests "requester|DJ|status|song[|reject reason]" (ids from 1).
        /// </summary>
        private static AppRun Boot(string name, string password = null, params string[] requests)
        {
            var run = new AppRun(s =>
            {
                Directory.CreateDirectory(s.PersistentDataPath);
                File.WriteAllText(Path.Combine(s.PersistentDataPath, "PlayerPrefs.json"), name == null ? "{}"
                    : "{\"USERNAME\":\"" + name + "\",\"PROFILE_CREATED\":1" + (password == null ? "" : ",\"DJ_PASSWORD\":\"" + password + "\",\"DJ_PASSWORD_SAVED\":1") + "}");
                var list = new JsonArray(requests.Select((r, i) => r.Split('|')).Select((f, i) => (JsonNode)new JsonObject
                {
                    ["id"] = i + 1, ["requester"] = f[0], ["targetDJ"] = f[1], ["status"] = f[2], ["song"] = f[3],
                    ["recipient"] = "you", ["greeting"] = "hello", ["rejectReason"] = f.Length > 4 ? f[4] : ""
                }).ToArray());
                File.WriteAllText(Path.Combine(s.ServerDataDir, "requests", "requests.json"),
                    new JsonObject { ["version"] = 1, ["nextId"] = requests.Length + 1, ["requests"] = list }.ToJsonString());
            }, withServer: true);
            run.RunToScene(Scenes.Main);
            return run;
        }

        /// <summary>Runs until the chat config, the DJ authorisation and the first request list have arrived.</summary>
        private static void Ready()
            => Assert.True(Host.RunUntil(() => RequestManager.Instance.GetChatConfig() != null && DJAuthorizationManager.Instance.IsLoaded && AppRun.Logged("STATUS CHECK"), 10));

        private static JsonArray Stored(AppRun run)
            => JsonNode.Parse(File.ReadAllText(Path.Combine(run.Settings.ServerDataDir, "requests", "requests.json")))["requests"].AsArray();

        /// <summary>What another client does: a form post to the request server.</summary>
        private static void Post(AppRun run, string path, string form)
            => Http.PostAsync(run.Settings.ServerUrl + path, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.EnsureSuccessStatusCode();

        private static RequestItemUI[] Rows(string queue) => AppRun.Find(queue + "Queue").GetComponentsInChildren<RequestItemUI>();

        private static string Songs(string queue) => string.Join(",", Rows(queue).Select(r => r.GetRequest().song + ":" + r.GetRequest().status));

        private static string Text(string path) => AppRun.Get<TMP_Text>(path).text;

        private static string Enabled(string panel, params string[] buttons) => string.Join(" ", buttons.Where(b => AppRun.Get<Button>(panel + b).interactable));

        private static void Until(Func<bool> condition, string what) => Assert.True(Host.RunUntil(condition, 8), what);

        [Fact]
        public void RequestWindow_AsksForAProfile_ThenFadesInForTheCurrentLayoutHidingItsButton_AndCloses()
        {
            using AppRun run = Boot(null);
            Host.Run(1f);
            run.Do("click Canvas/Layouts/Classic/RequestButton");
            Until(() => AppRun.Logged("SHOW MESSAGE = Please create a profile first."), "profile popup");
            Assert.False(AppRun.Find(Window).activeSelf);

            run.Do("type Canvas/Profile/Login/Name Anna");
            run.Do("click Canvas/Profile/Login/Create");
            Assert.Equal("", run.Do("click Canvas/Layouts/Classic/RequestButton"));
            Host.Run(0.1f);
            Assert.InRange(AppRun.Get<CanvasGroup>(Window).alpha, 0.1f, 0.9f);
            Assert.False(AppRun.Find("Canvas/Layouts/Classic/RequestButton").activeSelf);
            Host.Run(0.3f);
            Assert.Equal(1f, AppRun.Get<CanvasGroup>(Window).alpha);
            run.Do("click " + Window + "Close");
            Host.Run(0.4f);
            Assert.True(!AppRun.Find(Window).activeSelf && AppRun.Find("Canvas/Layouts/Classic/RequestButton").activeSelf);

            run.Do("click Canvas/Layouts/Classic/Next");
            Host.Run(1f);
            run.Do("click Canvas/Layouts/Neon/RequestButton");
            Host.Run(0.5f);
            Assert.True(AppRun.Find("Canvas/Layouts/Neon/RequestWindow").activeSelf && !AppRun.Find(Window).activeSelf);
        }

        [Fact]
        public void Form_OpenBeforeTheConfigArrived_ListsTheDJs_AndSubmitSendsTheRequestAsTheProfile()
        {
            using AppRun run = Boot("Anna");
            AppRun.Find(Window).SetActive(true);
            Until(() => AppRun.Get<TMP_Dropdown>(Window + "DJ").options.Count == 2, "the DJ list never filled");

            run.Do("type " + Window + "Song Song One");
            run.Do("type " + Window + "Recipient my sister");
            run.Do("type " + Window + "Greeting Happy birthday");
            run.Do("type " + Window + "Comment loud");
            run.Do("pick " + Window + "DJ 1");
            run.Do("click " + Window + "Submit");
            Assert.Equal("", AppRun.Get<TMP_InputField>(Window + "Song").text + AppRun.Get<TMP_InputField>(Window + "Greeting").text);
            Until(() => Songs(Mine) == "Song One:Pending", "the list did not refresh");
            JsonNode r = Stored(run)[0];
            Assert.Equal("1 Anna DJ Max my sister Song One Happy birthday loud DJ Max Pending",
                string.Join(" ", new[] { "id", "requester", "targetDJ", "recipient", "song", "greeting", "comment", "djName", "status" }.Select(k => r[k].ToString())));
            Assert.NotEqual("", (string)r["createdAt"]);
        }

        [Fact]
        public void DJLogin_AuthorisesOnNameAndPassword_ShowsThePanel_IsShownAtTheNextStart_AndIsForgotten()
        {
            using AppRun run = Boot("dj max");
            Ready();
            run.Do("type Canvas/DJSettings/Password nova123");
            run.Do("toggle Canvas/DJSettings/SavePassword");
            run.Do("click Canvas/DJSettings/Save");
            Host.Run(0.1f);
            Assert.True(AppRun.Logged("Keine DJ Autorisierung für dj max") && !AppRun.Find(Dj).activeSelf);
            run.Do("type Canvas/DJSettings/Password max456");
            run.Do("click Canvas/DJSettings/Save");
            Host.Run(0.1f);
            Assert.True(AppRun.Logged("DJ autorisiert: dj max") && AppRun.Find(Dj).activeSelf);

            run.Restart();
            run.RunToScene(Scenes.Main);
            Ready();
            Host.Run(0.1f);
            Assert.True(DJAuthorizationManager.Instance.IsAuthorized && AppRun.Find(Dj).activeSelf);
            Assert.Equal("max456", AppRun.Get<TMP_InputField>("Canvas/DJSettings/Password").text);

            run.Do("toggle Canvas/DJSettings/SavePassword");
            run.Do("click Canvas/DJSettings/Save");
            Host.Run(0.1f);
            Assert.True(!DJAuthorizationManager.Instance.IsAuthorized && !AppRun.Find(Dj).activeSelf);
            Assert.True(!PlayerPrefs.HasKey("DJ_PASSWORD") && AppRun.Get<TMP_InputField>("Canvas/DJSettings/Password").text == "");
        }

        [Fact]
        public void DJQueue_ListsTheOpenRequests_AndAcceptPlayingPlayedRejectDeleteReachTheServer()
        {
            using AppRun run = Boot("DJ Max", "max456", "Anna|DJ Max|Pending|One", "Ben|DJ Max|Pending|Two", "Cleo|DJ Max|Pending|Three",
                "Ben|DJ Max|Played|Old", "Ben|DJ Max|Rejected|Bad", "Ben|DJ Nova|Pending|Other");
            Ready();
            Until(() => Songs(Dj) == "One:Pending,Two:Pending,Three:Pending", "queue: " + Songs(Dj));
            string[] all = { "Accept", "Reject", "Playing", "Played", "Delete" };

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
            Assert.Equal("One Anna you hello Pending", string.Join(" ", new[] { "Song", "Requester", "Recipient", "Greeting", "Status" }.Select(t => Text(Dj + t + "Text"))));
            Assert.Equal("Accept Reject Delete", Enabled(Dj, all));
            Act("Accept", "One:Accepted,Two:Pending,Three:Pending");
            Assert.Equal(Color.green, Rows(Dj)[0].GetComponent<Image>().color);
            run.Do("click " + Dj + "Queue/RequestItem(Clone)");
            Assert.Equal("Playing Delete", Enabled(Dj, all));
            Act("Playing", "One:Playing,Two:Pending,Three:Pending");
            Act("Played", "Two:Pending,Three:Pending");
            Act("Reject", "Three:Pending");
            Act("Delete", "");
            Assert.Equal("1:Played: 2:Rejected:too slow 4:Played: 5:Rejected: 6:Pending:",
                string.Join(" ", Stored(run).Select(r => r["id"] + ":" + r["status"] + ":" + r["rejectReason"])));
        }

        [Fact]
        public void MyRequests_ShowTheOwnRequestsWithDetails_DeleteWhenAllowed_RefreshAndClear()
        {
            using AppRun run = Boot("Anna", null, "Anna|DJ Max|Pending|A", "Anna|DJ Max|Accepted|B", "Anna|DJ Nova|Rejected|C|too slow",
                "Anna|DJ Nova|Played|D", "Ben|DJ Max|Pending|E");
            Ready();
            Until(() => Rows(Mine).Length == 4, "my requests");
            Assert.Equal("A:1 B:0 C:1 D:1", string.Join(" ", Rows(Mine).Select(r =>
            {
                r.GetComponent<Button>().onClick.Invoke();
                return Text(Mine + "SongText") + ":" + (AppRun.Get<Button>(Mine + "Delete").interactable ? 1 : 0);
            })));
            Rows(Mine)[2].GetComponent<Button>().onClick.Invoke();
            Assert.Equal("too slow DJ Nova Rejected", Text(Mine + "RejectReasonText") + " " + Text(Mine + "DjText") + " " + Text(Mine + "StatusText"));
            run.Do("click " + Mine + "Delete");
            Until(() => Songs(Mine) == "A:Pending,B:Accepted,D:Played" && Stored(run).Count == 4, "delete");

            Post(run, "/requests/update", "id=2&status=Playing&rejectReason=");
            run.Do("click " + Mine + "Refresh");
            Until(() => Songs(Mine) == "A:Pending,B:Playing,D:Played", "refresh");
            run.Do("click " + Mine + "Queue/RequestItem(Clone)");
            run.Do("click " + Mine + "ClearSelection");
            Assert.True(Text(Mine + "SongText") == "" && !AppRun.Get<Button>(Mine + "Delete").interactable);
        }

        [Fact]
        public void StatusNews_PopUpForTheRequester_AndThePlayingNewsForEveryListener()
        {
            using AppRun run = Boot("Anna", null, "Anna|DJ Max|Pending|One", "Anna|DJ Max|Pending|Two", "Ben|DJ Max|Pending|Three");
            Ready();
            Post(run, "/requests/update", "id=3&status=Accepted&rejectReason=");
            Post(run, "/requests/update", "id=1&status=Accepted&rejectReason=");
            Until(() => AppRun.Logged("SHOW MESSAGE = ✔ Your request was accepted."), "accepted");
            Post(run, "/requests/update", "id=1&status=Playing&rejectReason=");
            Until(() => AppRun.Logged("SHOW MESSAGE = Your request \"One\" is playing now."), "playing");
            Until(() => AppRun.Logged("SHOW MESSAGE = Anna requests \"One\" for you.\nGreeting: hello"), "news of the own request");
            Post(run, "/requests/update", "id=2&status=Rejected&rejectReason=too slow");
            Post(run, "/requests/update", "id=3&status=Playing&rejectReason=");
            Until(() => AppRun.Logged("SHOW MESSAGE = Your request was rejected: too slow"), "rejected");
            Until(() => AppRun.Logged("SHOW MESSAGE = Ben requests \"Three\" for you.\nGreeting: hello"), "news of another's request");
            Assert.Single(Host.Log, l => l.Contains("Your request was accepted."));
        }

        [Fact]
        public void Polling_BringsAnotherClientsChangeIntoTheLists()
        {
            using AppRun run = Boot("DJ Max", "max456");
            Ready();
            Until(() => AppRun.Find(Dj).activeSelf, "panel");
            Post(run, "/requests/add", "requester=Ben&targetDJ=DJ Max&recipient=all&song=New&greeting=&comment=&djName=DJ Max");
            Until(() => Songs(Dj) == "New:Pending", "polling");
            Assert.True(AppRun.Logged("REQUEST POLLING -> REFRESH"));
        }
    }
}
