/*
 * Shows a text body in a UI Text and waits for Escape or Return. Escape closes the dialog and
 * hands input back to the object passed to Setup. Return does the same unless OnAcceptPressed has
 * listeners set in the Inspector; then it invokes them and the dialog stays open. Setup must run
 * before either key is pressed.
 */
using UnityEngine;
using UnityEngine.UI;


public class MessageDisplayControl : MonoBehaviour
{
    [Header("Set on Instance")]
    public Text BodyTextArea;

    [Header("Script set on use")]
    public string TextBody;

    [Header("Optional accept event")]
    public UnityEngine.Events.UnityEvent OnAcceptPressed;
    private GameObject _lastInputObject;

    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        _handleInput();
    }

    public void Setup(GameObject lastInputObj)
    {
        _lastInputObject = lastInputObj;
    }

    public void Setup(GameObject lastInputObj, string text)
    {
        Setup(lastInputObj);
        DrawText(text);
    }

    public void DrawText()
    {
        BodyTextArea.text = TextBody;
    }

    /// <summary>
    /// Stores the text first so that later DrawText() calls redraw it.
    /// </summary>
    public void DrawText(string text)
    {
        TextBody = text;
        DrawText();
    }

    private void _handleInput()
    {
        // Cancel
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            _activateLastInputController();
            this.gameObject.SetActive(false);
        }

        // GetPersistentEventCount counts only listeners set in the Inspector. Listeners added with
        // AddListener at runtime neither stop the close nor run here.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            // A serialized event is never null, so one with no calls set counts as none.
            if (OnAcceptPressed == null || OnAcceptPressed.GetPersistentEventCount() == 0)
            {
                _activateLastInputController();
                this.gameObject.SetActive(false);                
            }
            else
            {
                OnAcceptPressed.Invoke();
            }
        }
    }

    /// <summary>
    /// Unlike MenuControl's version, this reactivates the object itself and never ends an
    /// initiative turn.
    /// </summary>
    private void _activateLastInputController()
    {
        _lastInputObject.SetActive(true);
        WorldInputControl worldInput = _lastInputObject.GetComponent<WorldInputControl>();
        CombatInputControl combatInput = _lastInputObject.GetComponent<CombatInputControl>();
        MenuControl menuInput = _lastInputObject.GetComponent<MenuControl>();
        bool wasWorld = worldInput != null;
        bool wasCombat = combatInput != null;
        bool wasMenu = menuInput != null;

        if (wasWorld)
        {
            worldInput.enabled = true;
        }

        if (wasCombat)
        {
            combatInput.enabled = true;
        }

        if (wasMenu)
        {
            menuInput.enabled = true;
        }
    }
}
