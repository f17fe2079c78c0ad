using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// While the field has focus, the message and menu controllers are disabled, so typed letters don't
/// reach their key handlers. SaveMenuController maps A to J to save slots.
/// </summary>
public class SaveInputFieldControl : MonoBehaviour
{
    [Header("Mandatory")]
    public MessageDisplayControl MsgCtl;

    [Header("Pick one")]
    public SaveMenuController SaveCtl;
    public LoadMenuController LoadCtl;

    private InputField _field;
    private bool _isActiveField;

    // Start is called before the first frame update
    void Start()
    {
        _field = GetComponent<InputField>();
    }

    // Update is called once per frame
    void Update()
    {
        if (_field.isFocused)
        {
            _isActiveField = true;
            MsgCtl.enabled = false;
            if (SaveCtl != null)
            {
                SaveCtl.enabled = false;
            } 
            if (LoadCtl != null)
            {
                LoadCtl.enabled = false;
            }
           
        }
        else
        {
            // Only the field that had focus hands the controllers back, and handles Escape and
            // Return, once it has lost the focus.
            if (!_isActiveField)
            {
                return;
            }
            MsgCtl.enabled = true;
            if (SaveCtl != null)
            {
                SaveCtl.enabled = true;
            }
            if (LoadCtl != null)
            {
                LoadCtl.enabled = true;
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                _isActiveField = false;
            }
            // If both controllers are set, both are called.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                if (SaveCtl != null)
                {
                    SaveCtl.SaveGame(_field);
                } 
                if(LoadCtl != null)
                {
                    LoadCtl.LoadGame(_field);
                }
                _isActiveField = false;
            }

        }
    }
}
