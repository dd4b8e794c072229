/*
 * Builds the ranking, reward and quiz UI in code. The ranking system gets five ranks with
 * ascending point thresholds and its own audio source. The ranking display gets reward actions
 * created through Reward, and each one is kept in a local so the reset button at the end can reach
 * all four. Because that button's lambda captures the quiz reward, it is created after the quiz is
 * built.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// The ranking system as a root object that outlives a scene load, with its ranks and sounds; the
        /// rank-up popup, the ranking display with its sound switch, reset and rewards under Canvas/Ranking;
        /// the quiz with its panels under Canvas/Quiz, whose results give reward points.
        /// </summary>
        private static void BuildRanks(GameObject canvas, GameObject world)
        {
            Transform ui = canvas.transform;

            UserRankingSystem ranking = Ui.Add<UserRankingSystem>("RankingSystem");
            // requiredPoints ascend in array order: 0, 50, 150, 300, 500.
            Ui.Set(ranking, "rankData", new[] { Rank("Listener", 0), Rank("Regular", 50), Rank("Fan", 150), Rank("Superfan", 300), Rank("Legend", 500) });
            AudioSource sound = ranking.gameObject.AddComponent<AudioSource>();
            // The source stays silent until a rank sound is played through it.
            sound.playOnAwake = false;
            Ui.Set(ranking, "audioSource", sound);
            Ui.Set(ranking, "rankUpSound", Placeholders.Clip("RankUp"));
            Ui.Set(ranking, "maxRankSound", Placeholders.Clip("MaxRank"));

            RankUpPopup popup = Ui.Add<RankUpPopup>("RankUp", ui);
            GameObject popupRoot = Ui.Obj("Popup", popup.transform);
            Ui.Set(popup, "popupRoot", popupRoot);
            Ui.Set(popup, "canvasGroup", popupRoot.AddComponent<CanvasGroup>());
            Ui.Set(popup, "rankNameText", Ui.Tmp("RankName", popupRoot.transform));
            Ui.Set(popup, "rankImage", Ui.Add<Image>("RankImage", popupRoot.transform));

            // The ranking system of this scene is a duplicate after a reload: buttons reach the living one.
            Transform display = Ui.Add<RankingUI>("Ranking", ui).transform;
            Ui.Add<RankSoundSettings>("RankSound", display);
            // The instance is looked up when the button is clicked, not when it is built.
            Ui.Button("ResetRanking", display, () => UserRankingSystem.Instance.ResetRanking());
            Transform rewards = Ui.Obj("Rewards", display).transform;
            // Visit: 10 points the first time, then 1, with the first-time bonus on. It is given
            // on start, not from a button. Ui.Set hands back the RewardAction so it can be kept.
            RewardAction visit = Ui.Set(Reward(Ui.Obj("Visit", rewards), 10, 1, true), "giveOnStart", true);
            Button like = Ui.Button("Like", rewards);
            RewardAction liked = Reward(like.gameObject, 20, 2, true);
            // Reward does not touch the button, so the click is wired here to GivePoints.
            like.onClick.AddListener(liked.GivePoints);
            Button share = Ui.Button("Share", rewards);
            // Share: 5 points the first time and 0 after that, with no first-time bonus, and it is
            // limited to once.
            RewardAction shared = Ui.Set(Reward(share.gameObject, 5, 0, false), "onlyOnce", true);
            share.onClick.AddListener(shared.GivePoints);

            QuizManager quiz = Ui.Add<QuizManager>("Quiz", ui);
            Transform q = quiz.transform;
            quiz.startPanel = Ui.Obj("StartPanel", q);
            quiz.startButton = Ui.Button("Start", quiz.startPanel.transform);
            quiz.quizPanel = Ui.Obj("QuizPanel", q, false);
            Transform panel = quiz.quizPanel.transform;
            quiz.categoryText = Ui.Tmp("Category", panel);
            quiz.questionNumberText = Ui.Tmp("Number", panel);
            quiz.questionText = Ui.Tmp("Question", panel);
            quiz.timerText = Ui.Tmp("Timer", panel);
            quiz.timerProgressBar = Ui.Add<Slider>("TimerBar", panel);
            quiz.progressBar = Ui.Add<Slider>("Progress", panel);
            quiz.scoreText = Ui.Tmp("Score", panel);
            quiz.resultText = Ui.Tmp("Result", panel);
            // The quiz always gets exactly four answer buttons, Answer0 to Answer3, each with a
            // Label child.
            quiz.answerButtons = new Button[4];
            for (int i = 0; i < 4; i++)
            {
                quiz.answerButtons[i] = Ui.Button("Answer" + i, panel);
                Ui.Tmp("Label", quiz.answerButtons[i].transform);
            }
            quiz.resultsPanel = Ui.Obj("ResultsPanel", q, false);
            quiz.finalScoreText = Ui.Tmp("FinalScore", quiz.resultsPanel.transform);
            quiz.restartButton = Ui.Button("Restart", quiz.resultsPanel.transform);
            // This reward sits on the results panel and is set to give on enable: 25 points the
            // first time, then 5.
            RewardAction round = Ui.Set(Reward(quiz.resultsPanel, 25, 5, true), "giveOnEnable", true);
            quiz.highScorePanel = Ui.Obj("HighScorePanel", q, false);
            quiz.highScoreListText = Ui.Tmp("List", quiz.highScorePanel.transform);
            quiz.closeHighScoresButton = Ui.Button("Close", quiz.highScorePanel.transform);
            quiz.viewHighScoresButton = Ui.Button("HighScores", q);
            quiz.quitButton = Ui.Button("Quit", q);
            // The lambda captures the quiz, so the click sets the start panel active again.
            Ui.Button("Open", q, () => quiz.startPanel.SetActive(true));

            Ui.Button("ResetRewards", rewards, () =>
            {
                // Resets all four rewards kept above; a reward added elsewhere would need to be
                // added to this array.
                foreach (RewardAction reward in new[] { visit, liked, shared, round })
                {
                    reward.ResetReward();
                }
            });
        }

        private static RankData Rank(string name, int points)
            => new RankData { rankName = "Rank/" + name, rankSprite = Placeholders.Sprite(name), requiredPoints = points };

        private static RewardAction Reward(GameObject go, int first, int repeat, bool firstBonus)
        {
            // Adds the component to the given object, sets first and repeat points through its
            // setters, then sets the bonus flag. Returning Ui.Set's result lets callers chain
            // further settings.
            RewardAction reward = go.AddComponent<RewardAction>();
            reward.SetFirstRewardPoints(first);
            reward.SetRepeatRewardPoints(repeat);
            return Ui.Set(reward, "useFirstRewardBonus", firstBonus);
        }
    }
}
