/*
 * Shows the current and best scores, keeps the best score in PlayerPrefs and fades in the
 * game-over panel. Update polls GameManager's score each frame and touches the texts and prefs
 * only when the score changes. Button handlers either reload the scene or pass the undo request to
 * GameManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class UIManager : MonoBehaviour
{

    public static UIManager instance;

    public Text scoreText;
    public Text bestScoreText;
    int score;
    int maxScore;

    public CanvasGroup gameOverPanel;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // The panel stays hidden until GameOver turns it back on.
        gameOverPanel.gameObject.SetActive(false);

        maxScore = PlayerPrefs.GetInt("MaxScore", 0);
        bestScoreText.text = maxScore.ToString();
    }

    void Update()
    {
        if (score != GameManager.instance.score)
        {
            score = GameManager.instance.score;

            if (score > maxScore)
            {
                maxScore = score;
                // A new best score is stored at once, so it survives even if the game ends without
                // a game over.
                PlayerPrefs.SetInt("MaxScore", maxScore);
            }

            bestScoreText.text = maxScore.ToString();
            scoreText.text = score.ToString();
        }
    }

    public void GameOver()
    {
        gameOverPanel.gameObject.SetActive(true);
        StartCoroutine(GameOverCoroutine());
    }

    public IEnumerator GameOverCoroutine()
    {
        gameOverPanel.alpha = 0;
        // The alpha rises by Time.deltaTime per frame, so the fade takes about one second.
        while (gameOverPanel.alpha < 1f)
        {
            gameOverPanel.alpha = Mathf.MoveTowards(gameOverPanel.alpha, 1f , Time.deltaTime);
            yield return null;
        }
    }

    public void OnNewGameClick()
    {
        // Overwrites the stored "Last" entry before the Main scene reloads.
        PlayerPrefs.SetString("Last", string.Empty);
        SceneManager.LoadScene("Main");
    }

    public void OnRevokeClick()
    {
        GameManager.instance.Revoke();
    }
}
