/*
 * Shows the brawl's opening tutorial and hides the battle UI until it is dismissed. Levels with a
 * listed image get a full-screen picture that stays until the close button is pressed; others get
 * a text box, with level text or a default goal, that closes after m_TimeToStay seconds or on the
 * first touch. Dismissing hides this object, shows the UI again and starts the first turn.
 */
using Pelvivio;
using System.Collections.Generic;
using UnityEngine;
using UI = UnityEngine.UI;

public class BrawlTutorialScreen : MonoBehaviour
{
    public GameObject m_TextboxTutorial;
    public GameObject m_FullScreenTutorial;

    // time in seconds
    public float m_TimeToStay = 15.0f;

    /// <summary>
    /// Counts down from m_TimeToStay, set once in Start; only used while m_waitForTouch is set.
    /// </summary>
    float m_TimeLeft;

    // Level specific tutorials
    private Dictionary<int, string> m_levelTutorialImage;
    private Dictionary<int, string> m_levelTutorialText;
    bool m_waitForTouch;
    public GameObject _brawlScene;


    //***************************************************

    void Start()
    {
        m_TimeLeft = m_TimeToStay;

        Messaging.SendMessage("BrawlHideUI", null);

        // Set up level specific tutorial images
        m_levelTutorialImage = new Dictionary<int, string>
        {
            { 0, "tutorial/brawl_tutorial01" },
            { 7, "tutorial/brawl_tutorial02" }
        };

        // Set up level specific tutorial text
        m_levelTutorialText = new Dictionary<int, string>
        {
            { 6, "Get Knuckles to the handover" },
            { 15, "Get Hammer out of his cell" },
            { 22, "Get Blades to the exit to escape the prison" },
            { 29, "Defeat Bones!" }
        };

        // Lookup by level number
        int levelNumber = -1;
        // Without a current level the number stays -1, which no table holds, so the default text
        // is shown.
        if(Player.CurrentLevel != null)
        {
            levelNumber = Player.CurrentLevel.LevelNumber;
        }

        // Is there a custom tutorial image for this level
        if (m_levelTutorialImage.ContainsKey(levelNumber))
        {
            m_FullScreenTutorial.SetActive(true);
            m_TextboxTutorial.gameObject.SetActive(false);

            var tutImage = Resources.Load<Sprite>(m_levelTutorialImage[levelNumber]);
            m_FullScreenTutorial.transform.FindChild("image_fullscreen").GetComponent<UI.Image>().sprite = tutImage;

            m_waitForTouch = false;
        }
        else // Default
        {
            var tutText = m_levelTutorialText.ContainsKey(levelNumber) ? m_levelTutorialText[levelNumber] : "Knock out all enemies to win the brawl!";

            m_FullScreenTutorial.SetActive(false);
            m_TextboxTutorial.gameObject.SetActive(true);

            m_TextboxTutorial.transform.FindChild("label").GetComponent<PelvivioGUIText>().text = tutText;
            m_TextboxTutorial.transform.FindChild("icon").GetComponent<UI.Image>().sprite = Resources.Load<Sprite>("mode_brawl");

            m_waitForTouch = true;
        }
    }

    void OnEnable()
    {
        
    }
    /// <summary>
    /// Runs whenever the object is deactivated, including from DisableAndStartGame, sending
    /// OnTurnChange with value 0.
    /// </summary>
    void OnDisable()
    {
        Messaging.SendMessage("OnTurnChange", new MessageDataValue<int>(0));
    }
    void Update()
    {
        // A touch sets the time to zero, so the screen closes in that same frame.
        if (m_waitForTouch)
        {
            if (BrawlTouch.IsTouching())
            {
                m_TimeLeft = 0;
            }

            m_TimeLeft -= Time.deltaTime;

            if (m_TimeLeft <= 0.0f)
            {
                DisableAndStartGame();
            }
        }
    }

    public void OnCloseButtonPress()
    {
        DisableAndStartGame();
    }

    /// <summary>
    /// _brawlScene is optional; without it the UI returns but no first turn is started.
    /// </summary>
    private void DisableAndStartGame()
    {
        gameObject.SetActive(false);
        Messaging.SendMessage("BrawlShowUI", null);
        if (null != _brawlScene)
        {
            _brawlScene.GetComponent<Brawl>().OnFirstTurnStart();
        }
    }
}
