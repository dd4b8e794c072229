/*
 * Drives the main scene's feedback form through the run's command strings and checks what the
 * local server's form store keeps. Each test boots, fills the fields under the form prefix, clicks
 * submit, then waits or steps host time while reading labels and the responses file. Fill leaves
 * the form in its sending state, so callers only add the wait for the outcome message and the
 * checks after it.
 */
using System.Text.Json.Nodes;

namespace Tests
{
    /// <summary>The feedback form in the main scene, posting to the local server's form.</summary>
    public class FeedbackTests
    {
        private const string F = "Canvas/Feedback/";

        private static AppRun Boot(Action<Settings> configure = null) => Main(null, configure, true, 0.1f);

        private static string Text(string path) => Get<TMP_Text>(F + path).text;

        private static string Input(string path) => Get<TMP_InputField>(F + path).text;

        private static bool Interactable => Get<Button>(F + "SubmitButton").interactable;

        /// <summary>The fields of every response the server's form has kept.</summary>
        private static JsonNode[] Responses(AppRun run)
        {
            // The responses file is read fresh on every call. Before anything is posted it may not
            // exist, which yields an empty array, so Assert.Empty works without the file.
            string path = Path.Combine(run.Settings.ServerDataDir, "forms", "responses.json");
            // Only each response's fields node is returned, so tests index answers directly by
            // field key.
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))["responses"].AsArray().Select(r => r["fields"]).ToArray() : new JsonNode[0];
        }

        private static void Fill(AppRun run)
        {
            run.Do("type " + F + "Name Anna");
            run.Do("pick " + F + "Category 1");
            run.Do("type " + F + "Text The stream stutters at night.");
            // The asserts after the click run before any host time passes, so they check the state
            // set synchronously by the click: sending label, sending message and a disabled
            // button.
            run.Do("click " + F + "SubmitButton");
            Assert.Equal("Sending...", Text("SubmitButton/Label"));
            Assert.Equal("Feedback is being sent...", Text("Popup/Message"));
            Assert.False(Interactable);
        }

        [Fact]
        public void Send_PostsNameCategoryAndTextWithSystemInfo_AndClearsTheInputs()
        {
            using AppRun run = Boot();
            Fill(run);
            // Until polls until the success message appears, which absorbs however long the post
            // takes.
            Until(() => Text("Popup/Message") == "✓ Thank you! Your feedback has been sent.");
            JsonNode fields = Assert.Single(Responses(run));
            Assert.Equal("Anna", (string)fields["entry.2073682704"]);
            Assert.Equal("Bug Report", (string)fields["entry.2113896106"]);
            string body = (string)fields["entry.1770301015"];
            Assert.StartsWith("The stream stutters at night.\n\n------------------------\nSystem Information\n", body);
            Assert.Contains("\nPlayer Name: Anna\nGame Version: 1.0.0\n", body);
            // All four reset values are compared in one tuple: both inputs empty, and the dropdown
            // back at index 0, whose label reads General.
            Assert.Equal(("", "", 0, "General"), (Input("Name"), Input("Text"), Get<TMP_Dropdown>(F + "Category").value, Text("Category/Label")));
            Assert.Equal("✓ Sent", Text("SubmitButton/Label"));
            // Right after success the button still reads the sent label; 1.6 seconds of host time
            // is enough for it to re-enable and show its default label again.
            Host.Run(1.6f);
            Assert.True(Interactable);
            Assert.Equal("Send Feedback", Text("SubmitButton/Label"));
        }

        [Theory]
        [InlineData("")]
        [InlineData(" \n ")]
        public void Send_WithoutText_AsksForFeedbackAndSendsNothing(string text)
        {
            using AppRun run = Boot();
            run.Do("type " + F + "Name Anna");
            // The text is set directly instead of typed, so the whitespace-and-newline case
            // reaches the field unchanged; both empty and blank text must give the prompt.
            Get<TMP_InputField>(F + "Text").text = text;
            run.Do("click " + F + "SubmitButton");
            Assert.Equal("Please enter feedback first.", Text("Popup/Message"));
            // One second of host time gives any stray post the chance to land before the store is
            // checked as empty.
            Host.Run(1f);
            Assert.Empty(Responses(run));
            Assert.True(Interactable);
        }

        [Fact]
        public void Send_WhenTheServerAnswersWithAnError_ShowsTryAgainAndKeepsTheText()
        {
            using AppRun run = Boot(s => File.WriteAllText(Path.Combine(s.ServerDataDir, "forms", "settings.json"), "{ \"status\": 503 }"));
            Fill(run);
            Until(() => Text("Popup/Message") == "✗ Feedback could not be sent.");
            Assert.Equal("Try Again", Text("SubmitButton/Label"));
            Assert.False(Interactable);
            Assert.Empty(Responses(run));
            // Unlike the success case, where every input is cleared, a failure keeps the typed
            // text so it can be sent again.
            Assert.Equal("The stream stutters at night.", Input("Text"));
            Host.Run(1.6f);
            Assert.True(Interactable);
            Assert.Equal("Send Feedback", Text("SubmitButton/Label"));
        }
    }
}
