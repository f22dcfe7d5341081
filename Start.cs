// The start: plays the Unity engine's part for the scripts in src/. It builds scene "Main" as its scene
// file would, turns typed commands into the player's input for the engine stand-in in stubs/, runs
// frames and draws the board as text.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    const string help = "commands: drag DX DY | key Joystick1Button8..11 | undo | new | quit";

    public static void Main()
    {
        Open();
        Console.WriteLine(Screen());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine(Run(line) ? Screen() : help);
        }
    }

    /// <summary>
    /// Registers scene "Main", loads it and runs frames until it has settled.
    /// </summary>
    public static void Open()
    {
        SceneManager.scenes["Main"] = BuildMain;
        SceneManager.LoadScene("Main");
        Settle();
    }

    static void BuildMain()
    {
        var prefab = new GameObject();
        prefab.AddComponent<CellAnimation>();
        var game = new GameObject().AddComponent<GameManager>();
        game.cellPrefab = prefab;
        // Blank placeholder sprites, one per power from 1 to 17, each named by its tile value.
        game.sprites = Enumerable.Range(1, 17).Select(power => new Sprite { name = (1 << power).ToString() }).ToArray();
        var ui = new GameObject().AddComponent<UIManager>();
        ui.scoreText = new GameObject().AddComponent<Text>();
        ui.scoreText.text = "0";
        ui.bestScoreText = new GameObject().AddComponent<Text>();
        ui.gameOverPanel = new GameObject().AddComponent<CanvasGroup>();
    }

    /// <summary>
    /// Carries out one typed command and lets the game settle; false when the command is unknown.
    /// </summary>
    public static bool Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 3 && words[0] == "drag" && float.TryParse(words[1], out float dx) && float.TryParse(words[2], out float dy))
        {
            Drag(dx, dy);
        }
        else if (words.Length == 2 && words[0] == "key" && Enum.TryParse(words[1], out KeyCode key) && key.ToString() == words[1])
        {
            Input.keyDown = key;
        }
        else if (line.Trim() == "undo")
        {
            UIManager.instance.OnRevokeClick();
        }
        else if (line.Trim() == "new")
        {
            UIManager.instance.OnNewGameClick();
        }
        else
        {
            return false;
        }
        Settle();
        return true;
    }

    /// <summary>
    /// Presses the mouse for one frame, and leaves its release dx, dy pixels away for the next frame.
    /// </summary>
    public static void Drag(float dx, float dy)
    {
        Input.mousePosition = new Vector3(0f, 0f);
        Input.mouseDown = true;
        Engine.Frame();
        Input.mousePosition = new Vector3(dx, dy);
        Input.mouseUp = true;
    }

    static void Settle()
    {
        do
        {
            Engine.Frame();
        }
        while (Engine.coroutines.Count > 0);
    }

    /// <summary>
    /// The board, each cell drawn as the sprite name of the tile standing on it or '.', then the texts.
    /// </summary>
    public static string Screen()
    {
        GameManager game = GameManager.instance;
        string screen = "";
        for (int r = 0; r < game.size; r++)
        {
            for (int c = 0; c < game.size; c++)
            {
                Vector3 cell = game.GridToWorldPosition(r, c);
                Sprite sprite = Engine.objects.Where(o => o.transform.position == cell)
                    .Select(o => o.GetComponent<SpriteRenderer>()?.sprite).FirstOrDefault(s => s != null);
                screen += (sprite == null ? "." : sprite.name).PadLeft(6);
            }
            screen += "\n";
        }
        UIManager ui = UIManager.instance;
        screen += "score " + ui.scoreText.text + "  best " + ui.bestScoreText.text;
        if (ui.gameOverPanel.gameObject.activeSelf)
        {
            screen += "\ngame over (alpha " + ui.gameOverPanel.alpha.ToString("0.00") + ")";
        }
        return screen;
    }
}
