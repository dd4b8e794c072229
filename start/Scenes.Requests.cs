/*
 * Builds the song-request UI in code and wires it to a base server URL. One shared object carries
 * the request manager, its polling and a window guard. Each named layout gets a button and a form
 * window that open and close through that guard, and the finished list is handed to the guard
 * after the loop. One request-row prefab is shared by the listener's queue and the DJ queue, whose
 * buttons are both stored on the queue component and wired to its actions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// Song requests: the manager, polling and window guard in Canvas/Requests; in every layout a
        /// RequestButton that opens that layout's RequestWindow (the form: song, recipient, greeting,
        /// comment, DJ, Submit, Close); the listener's queue in Canvas/MyRequests; the DJ login in
        /// Canvas/DJSettings; the DJ queue in Canvas/DJ/Panel, shown to an authorised DJ only; the DJ
        /// authorisation as a root object that outlives a scene load.
        /// </summary>
        private static void BuildRequests(GameObject canvas, GameObject world)
        {
            Transform ui = canvas.transform;
            // Every endpoint below is this base URL plus a fixed path.
            string server = settings.ServerUrl;

            Transform requests = Ui.Obj("Requests", ui).transform;
            RequestManager manager = requests.gameObject.AddComponent<RequestManager>();
            Ui.Set(manager, "getRequestsURL", server + "/requests/list");
            Ui.Set(manager, "addRequestURL", server + "/requests/add");
            Ui.Set(manager, "updateRequestURL", server + "/requests/update");
            Ui.Set(manager, "deleteRequestURL", server + "/requests/delete");
            // Both the manager and the DJ authorisation use the same chat config path.
            Ui.Set(manager, "chatConfigURL", server + "/chat/chatconfig.json");
            Ui.Set(requests.gameObject.AddComponent<RequestPolling>(), "getVersionURL", server + "/requests/version");
            RequestWindowGuard guard = requests.gameObject.AddComponent<RequestWindowGuard>();
            // Created without a parent, so it is a root object.
            Ui.Set(Ui.Add<DJAuthorizationManager>("DJAuthorization"), "configUrl", server + "/chat/chatconfig.json");

            var layouts = new RequestUILayout[LayoutNames.Length];
            // One entry per name in LayoutNames, in the same order.
            for (int i = 0; i < layouts.Length; i++)
            {
                // Transform.Find returns null if no child exists at "Layouts/<name>", so each
                // named layout must already be under the canvas.
                Transform layout = ui.Find("Layouts/" + LayoutNames[i]);
                // Opening goes through the guard instead of activating the window directly.
                GameObject open = Ui.Button("RequestButton", layout, guard.TryOpenRequestWindow).gameObject;
                Transform window = Ui.Obj("RequestWindow", layout, false).transform;
                RequestForm form = window.gameObject.AddComponent<RequestForm>();
                Ui.Set(form, "songInput", Ui.Add<TMP_InputField>("Song", window));
                Ui.Set(form, "recipientInput", Ui.Add<TMP_InputField>("Recipient", window));
                Ui.Set(form, "greetingInput", Ui.Add<TMP_InputField>("Greeting", window));
                Ui.Set(form, "commentInput", Ui.Add<TMP_InputField>("Comment", window));
                TMP_Dropdown djs = Ui.Add<TMP_Dropdown>("DJ", window);
                Ui.Set(form, "djDropdown", djs);
                // A request is sent once the DJs are listed: each counts towards the statistics.
                Ui.Set(form, "submitButton", Ui.Button("Submit", window, () =>
                {
                    if (djs.options.Count > 0)
                    {
                        // The stats instance is looked up at click time.
                        StatsManager.Instance.AddStat(StatType.SongRequests);
                    }
                }));
                Ui.Button("Close", window, guard.CloseRequestWindow);
                layouts[i] = new RequestUILayout { layoutName = LayoutNames[i], requestWindow = window.gameObject, deactivateObjects = new[] { open }, activateObjects = new[] { open } };
            }
            // Set after the loop, so the guard receives every layout at once.
            Ui.Set(guard, "layouts", layouts);

            // A single row prefab serves both the listener's queue and the DJ queue.
            GameObject item = Host.Prefab("RequestItem");
            RequestItemUI row = item.AddComponent<RequestItemUI>();
            Ui.Set(row, "backgroundImage", item.AddComponent<Image>());
            Ui.Set(row, "button", item.AddComponent<Button>());
            Ui.Set(row, "canvasGroup", item.AddComponent<CanvasGroup>());
            Ui.Set(row, "songText", Ui.Tmp("Song", item.transform));
            Ui.Set(row, "requesterText", Ui.Tmp("Requester", item.transform));
            Ui.Set(row, "statusText", Ui.Tmp("Status", item.transform));

            UserQueueUI mine = Ui.Add<UserQueueUI>("MyRequests", ui);
            Ui.Set(mine, "requestItemPrefab", item);
            Ui.Set(mine, "contentParent", Ui.Obj("Queue", mine.transform).transform);
            // The delete button is stored on the queue component and also wired to delete the
            // selected request.
            Ui.Set(mine, "deleteButton", Ui.Button("Delete", mine.transform, mine.DeleteSelectedRequest));
            Ui.Button("Refresh", mine.transform, mine.RefreshButton);
            Ui.Button("ClearSelection", mine.transform, mine.ClearSelectionButton);

            DJSettings login = Ui.Add<DJSettings>("DJSettings", ui);
            Ui.Set(login, "djPasswordInput", Ui.Add<TMP_InputField>("Password", login.transform));
            Ui.Set(login, "savePasswordToggle", Ui.Add<Toggle>("SavePassword", login.transform));
            Ui.Set(login, "savePasswordButton", Ui.Button("Save", login.transform));
            Ui.Set(login, "deletePasswordButton", Ui.Button("Delete", login.transform));

            djPanel dj = Ui.Add<djPanel>("DJ", ui);
            DJQueueUI queue = Ui.Add<DJQueueUI>("Panel", dj.transform, false);
            // The DJ panel's root is the queue object itself, so the panel controls the whole
            // queue.
            Ui.Set(dj, "panelRoot", queue.gameObject);
            Ui.Set(queue, "requestItemPrefab", item);
            Ui.Set(queue, "contentParent", Ui.Obj("Queue", queue.transform).transform);
            // Each action button is both stored in a field and given the matching queue method as
            // its click handler.
            Ui.Set(queue, "acceptButton", Ui.Button("Accept", queue.transform, queue.AcceptRequest));
            Ui.Set(queue, "rejectButton", Ui.Button("Reject", queue.transform, queue.RejectRequest));
            Ui.Set(queue, "playingButton", Ui.Button("Playing", queue.transform, queue.PlayingRequest));
            Ui.Set(queue, "playedButton", Ui.Button("Played", queue.transform, queue.PlayedRequest));
            Ui.Set(queue, "deleteButton", Ui.Button("Delete", queue.transform, queue.DeleteRequest));
            // Each request status has its own colour: pending yellow, accepted green, rejected
            // red, playing cyan, played gray.
            Ui.Set(queue, "pendingColor", Color.yellow);
            Ui.Set(queue, "acceptedColor", Color.green);
            Ui.Set(queue, "rejectedColor", Color.red);
            Ui.Set(queue, "playingColor", Color.cyan);
            Ui.Set(queue, "playedColor", Color.gray);
        }
    }
}
