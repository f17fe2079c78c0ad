/*
 * Shows one tip from a fixed list in a UI Text. A random tip is drawn at start and again each time
 * the component is disabled, and the left and right arrow keys step through the list with
 * wrap-around. Init rebuilds the table, splicing the configured key names into the tips that
 * mention keys. _tipIndex holds the tip currently shown, so stepping continues from the randomly
 * drawn one.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameTips : MonoBehaviour
{

    public Text TipText;
    public Darkmoor.RandomTable<string> TipTable;

    private int _tipIndex;

    // Use this for initialization
    void Start()
    {
        Init();
        ChangeTip();
    }

    // Update is called once per frame
    void Update()
    {
        _handleInput();
    }

    /// <summary>
    /// Drawing on disable means the panel shows a freshly drawn tip the next time it is enabled,
    /// not the last one viewed.
    /// </summary>
    void OnDisable()
    {
        ChangeTip();
    }

    /// <summary>
    /// Replaces any existing table. ChangeTip also calls this lazily when the table is null.
    /// </summary>
    public void Init()
    {
        var config = GameConfiguration.Instance;

        var tips = new Darkmoor.RandomTable<string>();
        tips.AddItem("If combat gets too tough, you can run away by walking off the edge of the combat map.");
        tips.AddItem("Rest when you're wounded by pressing the " + config.Rest.ToString() + " key.");
        tips.AddItem("Resting will heal all of your health.");
        tips.AddItem("Each time you rest, you risk the chance of an ambush.");
        tips.AddItem("If you're ambushed while asleep, you have a chance each turn to wake up. If you are hit, you wake up immediately.");
        tips.AddItem("Your character gets a random set of unique abilities, which you can view from the stats menu.");
        tips.AddItem("Press " + config.Stats.ToString() + " to view your character's stats");
        tips.AddItem("Some enemies are easier to defeat than others.");
        tips.AddItem("Swamps and forests will slow your movement by half.");
        tips.AddItem("Mountains and the sea will block your movement.");
        tips.AddItem("Cactus plants on the combat maps will damage you if you walk into them.");
        tips.AddItem("Shrubs on the combat map will slow your movement, and the movement of your enemies.");
        tips.AddItem("The default movement keys are the 8 directional numpad keys, which can be changed in the Controls settings.");
        tips.AddItem("You can wait a turn by pressing " + config.Wait.ToString() + ".");
        tips.AddItem("To attack an enemy, just bump into them.");

        TipTable = tips;
    }

    public void ChangeTip()
    {
        if (TipTable == null)
        {
            Init();
        }

        // The index is drawn first and kept, so the next and previous steps move from the tip just
        // shown.
        _tipIndex = TipTable.GetResultIndex();
        string tipString = TipTable.GetResult(_tipIndex);
        TipText.text = tipString;
    }

    public void ShowNextTip()
    {
        _tipIndex++;
        // With the 15 tips above, stepping forward from index 14 gives 15, which is past the end,
        // so the index wraps to 0.
        if (_tipIndex > TipTable.CountPossibilites() - 1)
        {
            _tipIndex = 0;
        }
        string tipString = TipTable.GetResult(_tipIndex);
        TipText.text = tipString;
    }

    public void ShowPreviousTip()
    {
        _tipIndex--;
        if (_tipIndex < 0)
        {
            // Stepping back from 0 wraps to the last index, 14 with 15 tips.
            _tipIndex = TipTable.CountPossibilites() - 1;
        }
        string tipString = TipTable.GetResult(_tipIndex);
        TipText.text = tipString;
    }

    void _handleInput()
    {
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            ShowNextTip();
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            ShowPreviousTip();
        }
    }
}
