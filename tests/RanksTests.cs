/*
 * Drives the main scene through AppRun commands and frame runs, then checks the saved score in
 * PlayerPrefs, the ranking UI, the sounds recorded on the RankingSystem's AudioSource and the quiz
 * panels. Each test starts its own run with Main, sometimes seeded with PlayerPrefs JSON. Most
 * steps go through Do so that frames pass before the next assertion. Score and Sounds read state
 * the app leaves behind: the USER_SCORE key, and the clip names played as one-shots in play order.
 */
using System.Collections.Generic;

namespace Tests
{
    /// <summary>Rewards, the ranking system with its popup, display and sound switch, and the quiz.</summary>
    public class RanksTests
    {
        private const string R = "Canvas/Ranking/";
        private const string Q = "Canvas/Quiz/QuizPanel/";

        /// <summary>
        /// Sends every command in order, then runs 0.2 s of frames once, so that clicks, fades and
        /// saves have taken effect before the caller asserts.
        /// </summary>
        private static void Do(AppRun run, params string[] commands)
        {
            foreach (string command in commands)
            {
                run.Do(command);
            }
            Host.Run(0.2f);
        }

        /// <summary>
        /// A result of -1 means the USER_SCORE key is absent, as it is after the ranking reset.
        /// </summary>
        private static int Score => PlayerPrefs.GetInt("USER_SCORE", -1);

        private static List<string> Sounds => Get<AudioSource>("RankingSystem").PlayedOneShots.Select(c => c.name).ToList();

        [Fact]
        public void RewardsGiveFirstPointsOncePerSceneAndObjectThenRepeatPointsOrOnlyOnceUntilReset()
        {
            using AppRun run = Main();
            // A fresh start already holds 10 points, so every later total is counted from 10.
            Assert.Equal(10, Score);
            // Two clicks on each of the two rewards within one scene raise the score from 10 to
            // 37.
            Do(run, "click " + R + "Rewards/Like", "click " + R + "Rewards/Like", "click " + R + "Rewards/Share", "click " + R + "Rewards/Share");
            Assert.Equal(37, Score);
            // The one-time flag is saved under a key built from the scene and the object name.
            Assert.Equal(1, PlayerPrefs.GetInt("REWARD_" + Scenes.Main + "_Like"));

            // After a restart, one click on each reward adds only 1 + 2 + 5 = 8, giving 45.
            run.RestartToMain();
            Do(run, "click " + R + "Rewards/Like", "click " + R + "Rewards/Share");
            Assert.Equal(37 + 1 + 2 + 5, Score);
            // After ResetRewards, the two clicks add 20 + 5, giving 70, and the scene's Visit key
            // is gone.
            Do(run, "click " + R + "Rewards/ResetRewards", "click " + R + "Rewards/Like", "click " + R + "Rewards/Share");
            Assert.Equal(45 + 20 + 5, Score);
            Assert.False(PlayerPrefs.HasKey("REWARD_" + Scenes.Main + "_Visit"));
        }

        [Fact]
        public void RankUpSavesPlaysSoundShowsFadingPopupCapsAtTheLastRankAndResets()
        {
            using AppRun run = Main();
            // 10 + 45 = 55 reaches the next rank, and after Do's 0.2 s the popup is still fading
            // in.
            Do(run, "call RankingSystem AddPoints 45");
            Assert.Equal(55, Score);
            Assert.Equal(new[] { "RankUp" }, Sounds);
            Assert.InRange(Get<CanvasGroup>("Canvas/RankUp/Popup").alpha, 0.1f, 0.9f);
            Assert.Equal("Regular listener", Text("Canvas/RankUp/Popup/RankName"));
            Assert.Equal("Regular", Get<Image>("Canvas/RankUp/Popup/RankImage").sprite.name);
            // After 2 s the popup is fully shown, and after 2 s more it has faded out and been
            // deactivated.
            Host.Run(2f);
            Assert.Equal(1f, Get<CanvasGroup>("Canvas/RankUp/Popup").alpha);
            Host.Run(2f);
            Assert.False(Find("Canvas/RankUp/Popup").activeSelf);

            // 1000 points overshoot the last rank, yet the score stops at 500. The further 5 at
            // the cap play no third sound.
            Do(run, "call RankingSystem AddPoints 1000", "call RankingSystem AddPoints 5");
            Assert.Equal(500, Score);
            Assert.Equal(new[] { "RankUp", "MaxRank" }, Sounds);
            Assert.Equal("Legend", Text("Canvas/RankUp/Popup/RankName"));
            // The reset deletes the score key, so Score reads -1 while the display shows 0.
            Do(run, "click " + R + "ResetRanking");
            Assert.Equal(-1, Score);
            Assert.Equal("0", Text(R + "PointsText"));
        }

        [Fact]
        public void RankingDisplayShowsTranslatedRankProgressAndPointsToNextOrTheMaxRank()
        {
            using AppRun run = Main("{\"USER_SCORE\":90,\"I2 Language\":\"German\"}");
            // The run is seeded with 90 points and German, and the start adds 10. So 100 sits half
            // way along the slider and 50 points short of the next rank.
            Assert.Equal("100", Text(R + "PointsText"));
            Assert.Equal("Stammhörer", Text(R + "RankText"));
            Assert.Equal("Noch 50 Punkte bis zum nächsten Rang", Text(R + "NextRankText"));
            Assert.Equal(0.5f, Get<Slider>(R + "ProgressSlider").value);
            // 100 + 400 = 500 is the cap, so the slider is full and the next-rank line shows the
            // max-rank text.
            Do(run, "call RankingSystem AddPoints 400");
            Assert.Equal(("Legende", "Höchster Rang erreicht", 1f), (Text(R + "RankText"), Text(R + "NextRankText"), Get<Slider>(R + "ProgressSlider").value));
            Assert.Equal("Legend", Get<Image>(R + "RankImage").sprite.name);
        }

        [Fact]
        public void SoundToggleShowsAndSwitchesTheRankUpSound()
        {
            using AppRun run = Main();
            Assert.True(Get<Toggle>(R + "RankSound/SoundToggle").isOn);
            // Turning the sound off is saved as 0 and silences the rank-up that 45 points trigger.
            Do(run, "toggle " + R + "RankSound/SoundToggle", "call RankingSystem AddPoints 45");
            Assert.Equal(0, PlayerPrefs.GetInt("RANK_SOUND_ENABLED"));
            Assert.Empty(Sounds);
            // The saved switch survives a restart. Once it is turned back on, a rank-up plays its
            // sound again.
            run.RestartToMain();
            Assert.False(Get<Toggle>(R + "RankSound/SoundToggle").isOn);
            Do(run, "toggle " + R + "RankSound/SoundToggle", "call RankingSystem AddPoints 100");
            Assert.Equal(new[] { "RankUp" }, Sounds);
        }

        [Fact]
        public void QuizRoundOfShuffledQuestionsScoresAnswersTimesOutKeepsHighScoresAndRestartsAndQuits()
        {
            using AppRun run = Main("{\"HighScore_0\":100,\"HighScore_1\":40}");
            // Maps each question text (field 1) to its correct answer index (field 6) from the
            // quiz file, skipping lines that start with '#'.
            var answers = File.ReadLines(Path.Combine(run.Settings.StreamingAssets, "QuizQuestions.txt"))
                .Where(l => !l.StartsWith("#")).Select(l => l.Split('|')).ToDictionary(p => p[1], p => int.Parse(p[6]));
            var seen = new List<string>();
            Do(run, "click Canvas/Quiz/StartPanel/Start");
            for (int i = 0; i < 10; i++)
            {
                string question = Text(Q + "Question");
                // Question 1 is left to time out. Questions 4, 7 and 10 (i = 3, 6, 9) get the next
                // answer index, which wraps from 3 to 0 and is always wrong. The other six get the
                // right answer.
                int correct = answers[question], pick = i == 0 ? -1 : i % 3 == 0 ? (correct + 1) % 4 : correct;
                seen.Add(question);
                Assert.Equal($"Question {i + 1}/10", Text(Q + "Number"));
                if (pick < 0)
                {
                    Host.Run(15.1f);
                }
                else
                {
                    Do(run, "click " + Q + "Answer" + pick);
                }
                // Whatever was picked, the right answer turns green and a wrong pick turns red.
                Assert.Equal(pick < 0 ? "Time's Up!" : pick == correct ? "Correct!" : "Wrong!", Text(Q + "Result"));
                Assert.Equal(Color.green, Get<Image>(Q + "Answer" + correct).color);
                Assert.True(pick < 0 || pick == correct || Get<Image>(Q + "Answer" + pick).color.Equals(Color.red));
                // Waits out the pause after a result before the next question is read.
                Host.Run(1.6f);
            }
            // Ten different questions, in an order other than the file's first ten, show that the
            // round was shuffled.
            Assert.Equal(10, seen.Distinct().Count());
            Assert.NotEqual(answers.Keys.Take(10), seen);
            Assert.True(Find("Canvas/Quiz/ResultsPanel").activeSelf);
            // Six right answers give 60. The timeout counts as wrong, so there are 4 wrong, and
            // the seeded 100 stays the best score.
            Assert.Contains("Score: 60\nCorrect: 6\nWrong: 4\nAccuracy: 60%\nBest Score: 100", Text("Canvas/Quiz/ResultsPanel/FinalScore"));
            // Finishing the round adds 25 points to the start's 10.
            Assert.Equal(10 + 25, Score);

            Do(run, "click Canvas/Quiz/HighScores");
            // The new 60 is placed between the seeded 100 and 40.
            Assert.Equal("TOP 10 SCORES\n\n1. 100\n2. 60\n3. 40\n", Text("Canvas/Quiz/HighScorePanel/List"));
            Do(run, "click Canvas/Quiz/HighScorePanel/Close", "click Canvas/Quiz/ResultsPanel/Restart");
            Assert.True(Find("Canvas/Quiz/StartPanel").activeSelf && !Find("Canvas/Quiz/ResultsPanel").activeSelf);
            Do(run, "click Canvas/Quiz/StartPanel/Start", "click Canvas/Quiz/Quit");
            Assert.DoesNotContain(new[] { "StartPanel", "QuizPanel", "ResultsPanel", "HighScorePanel" }, p => Find("Canvas/Quiz/" + p).activeSelf);
            // After quitting, 20 s pass, more than the 15 s answer limit, and no time-up result
            // appears.
            Host.Run(20f);
            Assert.Equal("", Text(Q + "Result"));
        }
    }
}
