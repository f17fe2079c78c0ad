/*
 * A save menu with input fields listing existing saves, newest first; keys A to J save into fields
 * 0 to 9. A save is named by the field's text, or by the current time if the field is empty. The
 * name goes to GameSave.Save along with the please-wait box, and the menu then closes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SaveMenuController : MonoBehaviour
{
    [Header("Set on Instance")]
    public GameObject PleaseWaitBox;

    public GameSave SaveManager;
    public List<InputField> FileFieldList;
    public AudioSource MenuBeep;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {  
        _handleInput();
    }

    /// <summary>
    /// Fills the fields in order, starting with the newest save. When there are fewer saves than
    /// fields, the remaining fields keep their old text; for example, three saves fill only fields
    /// 0, 1 and 2.
    /// </summary>
    public void PopulateFileNameList()
    {
        List<FileDataRecord> fileList = _buildFileDataObjList();
        fileList = _orderByLastModified(fileList);

        for (int i = 0; i < FileFieldList.Count; i++)
        {
            if (i > (fileList.Count - 1))
            {
                return;
            }
            string fileName = fileList[i].FileName;
            FileFieldList[i].text = fileName;
        }
    }

    public void SaveGame(InputField field)
    {
        string saveName = field.text;
        // An empty name is replaced by the current local time and written back into the field, so
        // the field shows the name actually used.
        if (saveName == "")
        {
            saveName = System.DateTime.Now.ToString("yyyy-MM-ddThhmmss");
            field.text = saveName;
        }
        SaveManager.Save(saveName, PleaseWaitBox);
        // Saving closes the menus it came from; this dialog is one of them.
        gameObject.SetActive(false);
    }

    private void _handleInput()
    {
        // Each key maps to one field index, so FileFieldList needs an entry for every key that can
        // be pressed; J needs ten. Several keys pressed in one frame each trigger a save.
        if (Input.GetKeyDown(KeyCode.A))
        {
            _saveGame(0);
        }
        if (Input.GetKeyDown(KeyCode.B))
        {
            _saveGame(1);
        }
        if (Input.GetKeyDown(KeyCode.C))
        {
            _saveGame(2);
        }
        if (Input.GetKeyDown(KeyCode.D))
        {
            _saveGame(3);
        }
        if (Input.GetKeyDown(KeyCode.E))
        {
            _saveGame(4);
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            _saveGame(5);
        }
        if (Input.GetKeyDown(KeyCode.G))
        {
            _saveGame(6);
        }
        if (Input.GetKeyDown(KeyCode.H))
        {
            _saveGame(7);
        }
        if (Input.GetKeyDown(KeyCode.I))
        {
            _saveGame(8);
        }
        if (Input.GetKeyDown(KeyCode.J))
        {
            _saveGame(9);
        }
    }

    private void _saveGame(int textBoxIndex)
    {
        MenuBeep.Play();
        InputField field = FileFieldList[textBoxIndex];
        SaveGame(field);
    }

    /// <summary>
    /// Each subdirectory of "saves", relative to the working directory, counts as one save. It is
    /// named by the part after the last path separator. If listing fails, the error is logged and
    /// the list returned so far.
    /// </summary>
    private List<FileDataRecord> _buildFileDataObjList()
    {
        string directoryPath = "saves";
        List<FileDataRecord> FileList = new List<FileDataRecord>();
        try
        {
            string[] dirs = Directory.GetDirectories(directoryPath);
            foreach(string dir in dirs)
            {
                FileDataRecord record = new FileDataRecord();                
                string[] pathNames = dir.Split(Path.DirectorySeparatorChar);
                string fileName = pathNames[pathNames.Length - 1];
                record.FilePath = dir;
                record.FileName = fileName;
                record.LastModified = Directory.GetLastWriteTime(dir);
                FileList.Add(record);
            }
        } 
        catch (System.Exception ex)
        {
            Debug.LogError("Problem getting dirrectories: " + ex.Message);
        }
        return FileList;
    }

    private List<FileDataRecord> _orderByLastModified(List<FileDataRecord> fileList)
    {
        // Sorted oldest first and then reversed, which gives newest first.
        List<FileDataRecord> newList = fileList.OrderBy(x => x.LastModified).ToList();
        newList.Reverse();
        return newList;
    }

}
