/*
 * Opens dialogs over this menu and disables its MenuControl so input goes to the dialog.
 * ShowLoadConfirm opens the load confirmation box. OnLoadConfirm opens the load menu with its save
 * list filled in. Each dialog receives this object through its setup call.
 */
using UnityEngine;

public class SaveMenuConfirmation : MonoBehaviour
{
    public MenuControl ThisMenu;
    public MenuControl LoadConfirmationBox;
    public MenuControl SaveConfirmationBox;
    public MessageDisplayControl GameSaveMenu;
    public MessageDisplayControl GameLoadMenu;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ShowLoadConfirm()
    {
        LoadConfirmationBox.gameObject.SetActive(true);
        LoadConfirmationBox.SetupMenu(gameObject, null, false); 
        ThisMenu.enabled = false;
    }

    public void ShowSaveConfirm()
    {
        
    }

    public void OnLoadConfirm()
    {        
        GameLoadMenu.gameObject.SetActive(true);
        GameLoadMenu.Setup(gameObject);
        GameLoadMenu.GetComponent<LoadMenuController>().PopulateFileNameList();
        ThisMenu.enabled = false;

    }

    public void OnSaveConfirm()
    {
        
    }
}
