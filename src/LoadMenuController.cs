/*
 * Lists the save folders under the relative "saves" directory, newest first, in up to ten text
 * fields, and loads the one picked by a letter key. PopulateFileNameList reads each folder into a
 * record with its name, path and write time, sorts the records, and copies the names into
 * FileFieldList in order. Keys A–J then hand the matching field's text to SaveManager, skipping
 * empty fields.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

public class LoadMenuController : MonoBehaviour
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
    /// Fills fields only as far as there are records. With 3 saves and 10 fields, fields 0–2 get
    /// names and the loop returns at i = 3, so fields 3–9 keep whatever text they already held.
    /// </summary>
    public void PopulateFileNameList()
    {
        List<FileDataRecord> fileList = _buildFileDataObjList();

        // Order the list by last modified (newest at the top)
        fileList = _orderByLastModified(fileList);

        for (int i = 0; i < FileFieldList.Count; i++)
        {
            if (i > fileList.Count - 1)
            {
                return;
            }

            string fileName = fileList[i].FileName;
            FileFieldList[i].text = fileName;
        }
    }

    public void LoadGame(InputField field)
    {
        string fileName = field.text;

        // An empty field means that slot has no save, so a key press on it only plays the beep
        // from _loadGame.
        if (fileName == "")
        {
            // empty so don't load
            return;
        }

        SaveManager.Load(fileName, PleaseWaitBox);
    }

    /// <summary>
    /// Keys A through J map in order to field indexes 0 to 9. Each key is checked on its own, so
    /// two keys pressed in one frame each start a load.
    /// </summary>
    private void _handleInput()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
            _loadGame(0);
        }

        if (Input.GetKeyDown(KeyCode.B))
        {
            _loadGame(1);
        }

        if (Input.GetKeyDown(KeyCode.C))
        {
            _loadGame(2);
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            _loadGame(3);
        }

        if (Input.GetKeyDown(KeyCode.E))
        {
            _loadGame(4);
        }

        if (Input.GetKeyDown(KeyCode.F))
        {
            _loadGame(5);
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            _loadGame(6);
        }

        if (Input.GetKeyDown(KeyCode.H))
        {
            _loadGame(7);
        }

        if (Input.GetKeyDown(KeyCode.I))
        {
            _loadGame(8);
        }

        if (Input.GetKeyDown(KeyCode.J))
        {
            _loadGame(9);
        }
    }

    private void _loadGame(int textBoxIndex)
    {
        MenuBeep.Play();
        InputField iField = FileFieldList[textBoxIndex];
        LoadGame(iField);
    }

    /// <summary>
    /// The path is relative to the process working directory. If listing fails, for example because
    /// the folder does not exist, the error is logged and the records gathered so far are returned,
    /// which may be an empty list.
    /// </summary>
    private List<FileDataRecord> _buildFileDataObjList()
    {
        string dirPath = "saves";
        List<FileDataRecord> fileList = new List<FileDataRecord>();

        try
        {
            string[] dirs = Directory.GetDirectories(dirPath);

            foreach(string dir in dirs)
            {
                FileDataRecord fRecord = new FileDataRecord();

                // Keeps the text after the last path separator, so "saves\hero1" gives "hero1".
                string[] tokens = dir.Split(Path.DirectorySeparatorChar);
                string fName = tokens[tokens.Length - 1];

                fRecord.FilePath = dir;
                fRecord.FileName = fName;
                fRecord.LastModified = Directory.GetLastWriteTime(dir);

                fileList.Add(fRecord);
            }
        }
        catch (Exception excep)
        {
            Debug.LogError("Problem getting dirrectories: " + excep.Message);
        }

        return fileList;
    }
    
    /// <summary>
    /// OrderBy sorts oldest first and keeps equal times in input order, so reversing gives newest
    /// first. Times 1, 3, 2 come out 3, 2, 1, and two saves with the same time end up in the
    /// reverse of their input order.
    /// </summary>
    private List<FileDataRecord> _orderByLastModified(List<FileDataRecord> fileList)
    {
        List<FileDataRecord> orderedList = fileList.OrderBy(x => x.LastModified).ToList();
        orderedList.Reverse();

        return orderedList;
    }
}
