/*
 * Shows a character's attributes or conditions in a shared message display opened from a menu.
 * Setup stores the stats and the menu object last in use. Either Open method then builds rich text
 * from the stats, passes that text and the menu object to the display, shows the display and
 * disables the menu's MenuControl.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusPanelActions : MonoBehaviour
{
    [Header("Set on Instance")]
    public MessageDisplayControl Display;

    [Header("Script set on use")]
    private CombatStats _stats;
    private GameObject _lastInput;

    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    /// <summary>
    /// Both values are read by the Open methods, so this call has to come before either of them.
    /// </summary>
    public void Setup(CombatStats stats, GameObject lastInput)
    {
        this._stats = stats;
        this._lastInput = lastInput;
    }

    public void OpenAttributeView()
    {
        string textToDisplay = this._createAttributeText();
        this.Display.Setup(this._lastInput, textToDisplay);
        this.Display.gameObject.SetActive(true);
        this._lastInput.GetComponent<MenuControl>().enabled = false;
    }

    public void OpenConditionView()
    {
        string textToDisplay = this._createConditionText();
        this.Display.Setup(this._lastInput, textToDisplay);
        this.Display.gameObject.SetActive(true);
        this._lastInput.GetComponent<MenuControl>().enabled = false;
    }

    private string _createAttributeText()
    {
        string result = "<color=cyan>Attributes</color>\n\n";
        // An empty list gives the header followed by None. Otherwise each entry sits on its own
        // line, ending in a newline.
        if (this._stats.AspectList.Count == 0)
        {
            result += "None";
        }

        foreach (Aspect asp in this._stats.AspectList)
        {
            result += asp.ToString() + "\n";
        }

        return result;
    }

    private string _createConditionText()
    {
        string result = "<color=cyan>Conditions</color>\n\n";
        if (this._stats.ConditionList.Count == 0)
        {
            result += "None";
        }

        foreach (Aspect asp in this._stats.ConditionList)
        {
            result += asp.ToString() + "\n";
        }

        return result;
    }
}
