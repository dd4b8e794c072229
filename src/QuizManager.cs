/*
 * Runs a timed multiple-choice quiz. Start loads pipe-separated questions from StreamingAssets and
 * wires the buttons; BeginQuiz resets state, picks a round and shows the first question. Update
 * counts the timer down, and either an answer click or a timeout reaches RevealAnswer, which
 * scores, colours the buttons and schedules NextQuestion through Invoke. After the last question
 * EndQuiz stores the score in a ten-entry PlayerPrefs high-score list. The answered and quizActive
 * flags gate both the timer and answer input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class QuizManager : MonoBehaviour
{
    /// <summary>
    /// One parsed file line; answers always holds exactly four entries, and correctAnswerIndex
    /// selects one of them.
    /// </summary>
    [Serializable]
    public class Question
    {
        public string category;
        public string questionText;
        public string[] answers;
        public int correctAnswerIndex;
        public float timeLimit;
    }

    /// <summary>
    /// allQuestions holds everything loaded; quizQuestions is the current round's subset, which
    /// currentIndex indexes.
    /// </summary>
    private readonly List<Question> allQuestions = new List<Question>();
    private readonly List<Question> quizQuestions = new List<Question>();

    [Header("Panels")]
    public GameObject startPanel;
    public GameObject quizPanel;
    public GameObject highScorePanel;
    public GameObject resultsPanel;

    [Header("UI")]
    public TMP_Text categoryText;
    public TMP_Text questionNumberText;
    public TMP_Text questionText;
    public TMP_Text timerText;
    public TMP_Text resultText;
    public TMP_Text finalScoreText;
    public TMP_Text highScoreListText;
    public TMP_Text scoreText;   // current score label

    [Header("Bars")]
    public Slider progressBar;
    public Slider timerProgressBar;

    [Header("Buttons")]
    public Button[] answerButtons;
    public Button startButton;
    public Button restartButton;
    public Button quitButton;
    public Button viewHighScoresButton;
    public Button closeHighScoresButton;

    [Header("File")]
    public string fileName = "QuizQuestions.txt";

    [Header("Settings")]
    public int questionsPerRound = 10;
    public bool randomizeQuestions = true;
    public int pointsPerCorrectAnswer = 10;
    public float answerRevealDuration = 1.5f;

    [Header("Colors")]
    public Color normalColor = Color.white;
    public Color correctColor = Color.green;
    public Color wrongColor = Color.red;

    private int currentIndex;
    private int score;
    private int correctAnswers;
    private float currentTime;
    /// <summary>
    /// True from the moment an answer or timeout is revealed until the next question is shown; it
    /// freezes the timer and blocks further clicks.
    /// </summary>
    private bool answered;
    /// <summary>
    /// False before a round starts and after it ends, so Update does nothing outside a round.
    /// </summary>
    private bool quizActive;

    void Start()
    {
        LoadQuestionsFromFile();

        if (quizPanel) quizPanel.SetActive(false);
        if (highScorePanel) highScorePanel.SetActive(false);
        if (resultsPanel) resultsPanel.SetActive(false);
        if (startPanel) startPanel.SetActive(true);

        if (restartButton) restartButton.gameObject.SetActive(false);

        UpdateScoreUI();

        if (startButton) startButton.onClick.AddListener(BeginQuiz);
        if (restartButton) restartButton.onClick.AddListener(RestartQuiz);
        if (quitButton) quitButton.onClick.AddListener(QuitQuiz);
        if (viewHighScoresButton) viewHighScoresButton.onClick.AddListener(ShowHighScores);
        if (closeHighScoresButton) closeHighScoresButton.onClick.AddListener(CloseHighScores);
    }

    void Update()
    {
        if (!quizActive || answered) return;

        currentTime -= Time.deltaTime;

        // Rounded up, so 3.2 seconds left displays "4"; a negative remainder displays "0".
        if (timerText) timerText.text = $"{Mathf.Max(0, Mathf.CeilToInt(currentTime))}";
        if (timerProgressBar) timerProgressBar.value = Mathf.Max(0, currentTime);

        // -1 marks a timeout, since no button index is negative.
        if (currentTime <= 0)
            RevealAnswer(-1);
    }

    public void BeginQuiz()
    {
        if (startPanel) startPanel.SetActive(false);
        if (resultsPanel) resultsPanel.SetActive(false);
        if (quizPanel) quizPanel.SetActive(true);

        StartQuiz();
    }

    /// <summary>
    /// State is reset before questions are prepared, so any NextQuestion still pending from an
    /// earlier round is cancelled first.
    /// </summary>
    void StartQuiz()
    {
        ResetRuntimeState();
        PrepareQuestions();

        if (progressBar)
        {
            progressBar.maxValue = quizQuestions.Count;
            progressBar.value = 0;
        }

        quizActive = true;
        ShowQuestion();
    }

    /// <summary>
    /// Returns to the start panel; a new round begins only when BeginQuiz runs again.
    /// </summary>
    public void RestartQuiz()
    {
        ResetQuiz();

        if (resultsPanel) resultsPanel.SetActive(false);
        if (quizPanel) quizPanel.SetActive(false);
        if (startPanel) startPanel.SetActive(true);
    }

    /// <summary>
    /// Resets the round and hides every panel, the start panel included.
    /// </summary>
    public void QuitQuiz()
    {
        ResetQuiz();

        if (quizPanel) quizPanel.SetActive(false);
        if (resultsPanel) resultsPanel.SetActive(false);
        if (highScorePanel) highScorePanel.SetActive(false);

        if (startPanel) startPanel.SetActive(false);
    }

    void ResetQuiz()
    {
        ResetRuntimeState();

        quizQuestions.Clear();

        if (progressBar) progressBar.value = 0;
        if (timerProgressBar) timerProgressBar.value = 0;

        // Answer buttons stay disabled until ShowQuestion enables them for the next round.
        foreach (var btn in answerButtons)
        {
            if (btn)
            {
                btn.interactable = false;
                ResetButtonColor(btn);
            }
        }
    }

    void ResetRuntimeState()
    {
        // Cancels a NextQuestion scheduled by RevealAnswer, so an old reveal cannot advance a
        // reset or newly started round.
        CancelInvoke();

        currentIndex = 0;
        score = 0;
        correctAnswers = 0;
        currentTime = 0;

        UpdateScoreUI();

        answered = false;
        quizActive = false;

        if (resultText)
        {
            resultText.text = "";
            resultText.color = normalColor;
        }

        if (finalScoreText) finalScoreText.text = "";
        if (timerText) timerText.text = "";

        if (restartButton) restartButton.gameObject.SetActive(false);
    }

    void UpdateScoreUI()
    {
        if (scoreText)
            scoreText.text = $"Score: {score}";
    }

    /// <summary>
    /// Expected line format:
    /// category|question|answer1|answer2|answer3|answer4|correctIndex|timeLimit. Blank lines and
    /// lines starting with '#' are skipped, lines with fewer than eight fields are ignored, and
    /// extra fields are dropped. A missing file leaves the list empty, so a round ends at once. A
    /// non-numeric index or time throws from Parse, and later lines are not loaded.
    /// </summary>
    void LoadQuestionsFromFile()
    {
        allQuestions.Clear();

        string path = Path.Combine(Application.streamingAssetsPath, fileName);
        if (!File.Exists(path))
        {
            return;
        }

        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                continue;

            string[] parts = line.Split('|');
            if (parts.Length < 8) continue;

            allQuestions.Add(new Question
            {
                category = parts[0],
                questionText = parts[1],
                answers = new string[] { parts[2], parts[3], parts[4], parts[5] },
                correctAnswerIndex = int.Parse(parts[6]),
                timeLimit = float.Parse(parts[7], CultureInfo.InvariantCulture)
            });
        }
    }

    void PrepareQuestions()
    {
        quizQuestions.Clear();

        List<Question> pool = new List<Question>(allQuestions);

        if (randomizeQuestions)
        {
            // Fisher-Yates shuffle: slot i swaps with a random slot from i to the end (Range's
            // upper int bound is exclusive), so every order is equally likely.
            for (int i = 0; i < pool.Count; i++)
            {
                int rand = UnityEngine.Random.Range(i, pool.Count);
                (pool[i], pool[rand]) = (pool[rand], pool[i]);
            }
        }

        // With 25 loaded questions and 10 per round the round has 10; with only 6 loaded it has 6.
        int count = Mathf.Min(questionsPerRound, pool.Count);

        for (int i = 0; i < count; i++)
            quizQuestions.Add(pool[i]);
    }

    void ShowQuestion()
    {
        // Running past the last question is how a round ends, including a round with no questions.
        if (currentIndex >= quizQuestions.Count)
        {
            EndQuiz();
            return;
        }

        answered = false;

        Question q = quizQuestions[currentIndex];

        categoryText.text = q.category;
        questionNumberText.text = $"Question {currentIndex + 1}/{quizQuestions.Count}";
        questionText.text = q.questionText;

        resultText.text = "";
        resultText.color = normalColor;

        currentTime = q.timeLimit;

        if (timerProgressBar)
        {
            timerProgressBar.maxValue = q.timeLimit;
            timerProgressBar.value = q.timeLimit;
        }

        if (progressBar)
            progressBar.value = currentIndex;

        // Buttons beyond the question's answer count are hidden; file-loaded questions always have
        // four answers.
        for (int i = 0; i < answerButtons.Length; i++)
        {
            if (i >= q.answers.Length)
            {
                answerButtons[i].gameObject.SetActive(false);
                continue;
            }

            Button btn = answerButtons[i];
            btn.gameObject.SetActive(true);
            btn.interactable = true;

            ResetButtonColor(btn);

            TMP_Text label = btn.GetComponentInChildren<TMP_Text>();
            if (label) label.text = q.answers[i];

            // Each lambda captures its own copy of the index; RemoveAllListeners stops handlers
            // from piling up across questions.
            int index = i;
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() => SelectAnswer(index));
        }
    }

    public void SelectAnswer(int index)
    {
        // Ignores clicks after a reveal until ShowQuestion clears the flag.
        if (!answered) RevealAnswer(index);
    }

    void RevealAnswer(int selected)
    {
        answered = true;

        Question q = quizQuestions[currentIndex];

        // The correct answer turns correctColor and a wrong pick turns wrongColor; the other
        // buttons keep normalColor from ShowQuestion.
        for (int i = 0; i < q.answers.Length; i++)
        {
            Image img = answerButtons[i].GetComponent<Image>();
            if (!img) continue;

            if (i == q.correctAnswerIndex)
                img.color = correctColor;
            else if (i == selected)
                img.color = wrongColor;
        }

        foreach (var btn in answerButtons)
            btn.interactable = false;

        // Checked first, so only a pick that matches correctAnswerIndex scores; -1 then means a
        // timeout and any other value is a wrong pick.
        if (selected == q.correctAnswerIndex)
        {
            score += pointsPerCorrectAnswer;
            correctAnswers++;

            UpdateScoreUI();

            resultText.text = "Correct!";
            resultText.color = correctColor;
        }
        else if (selected == -1)
        {
            resultText.text = "Time's Up!";
            resultText.color = wrongColor;
        }
        else
        {
            resultText.text = "Wrong!";
            resultText.color = wrongColor;
        }

        // The result stays visible for answerRevealDuration seconds before the next question.
        Invoke(nameof(NextQuestion), answerRevealDuration);
    }

    void NextQuestion()
    {
        currentIndex++;
        ShowQuestion();
    }

    void EndQuiz()
    {
        quizActive = false;

        if (quizPanel) quizPanel.SetActive(false);
        if (resultsPanel) resultsPanel.SetActive(true);

        // Saved before HighScore_0 is read, so the best score shown already includes this round.
        SaveScore(score);

        int best = PlayerPrefs.GetInt("HighScore_0", 0);

        // For example, 7 correct of 10 gives 70%; an empty round gives 0 instead of dividing by
        // zero.
        float accuracy = quizQuestions.Count > 0
            ? (float)correctAnswers / quizQuestions.Count * 100f
            : 0;

        finalScoreText.text =
            "QUIZ COMPLETE\n\n" +
            $"Score: {score}\n" +
            $"Correct: {correctAnswers}\n" +
            $"Wrong: {quizQuestions.Count - correctAnswers}\n" +
            $"Accuracy: {accuracy:0}%\n" +
            $"Best Score: {best}";

        if (restartButton) restartButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Adds the new score to the ten stored ones, sorts the eleven in descending order and writes
    /// back the top ten, dropping the lowest. With stored scores 100, 90, …, 10 and a new 55, the
    /// list becomes 100 … 60, 55, 50 … 20. Empty slots read as 0.
    /// </summary>
    void SaveScore(int newScore)
    {
        List<int> scores = new List<int>();

        for (int i = 0; i < 10; i++)
            scores.Add(PlayerPrefs.GetInt($"HighScore_{i}", 0));

        scores.Add(newScore);

        scores.Sort((a, b) => b.CompareTo(a));

        for (int i = 0; i < 10; i++)
            PlayerPrefs.SetInt($"HighScore_{i}", scores[i]);

        PlayerPrefs.Save();
    }

    public void ShowHighScores()
    {
        if (highScorePanel)
            highScorePanel.SetActive(true);

        string output = "TOP 10 SCORES\n\n";

        for (int i = 0; i < 10; i++)
        {
            int s = PlayerPrefs.GetInt($"HighScore_{i}", 0);
            // Zero is the default for an empty slot, so those slots are skipped and the numbering
            // shows gaps only at the end.
            if (s > 0) output += $"{i + 1}. {s}\n";
        }

        if (highScoreListText)
            highScoreListText.text = output;
    }

    public void CloseHighScores()
    {
        if (highScorePanel)
            highScorePanel.SetActive(false);
    }

    void ResetButtonColor(Button button)
    {
        Image img = button.GetComponent<Image>();
        if (img) img.color = normalColor;
    }
}
