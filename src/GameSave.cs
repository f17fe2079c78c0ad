/*
 * Writes and restores a game under a folder named for the save. The world map, the party and the
 * encounter list go into one JSON file, and each player character goes into its own file under a
 * characters subfolder, named by its id. Saving empties the folder, refills the shared
 * _worldSaveData, writes it and then writes the characters. Loading reads the world file back into
 * that same field and checks it for completeness and a matching major and minor version before
 * touching the scene. It then rebuilds the party, redraws the area around it, replaces the
 * encounter mobs and restarts world initiative.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameSave : MonoBehaviour
{

    [Header("Instances of Data Sources")]
    public WorldFactory WorldData;
    public Transform WorldMobList;
    public WorldEncounterSpawner EncounterSpawner;
    public InitiativeTracker WorldInitiative;
    public PlayerCharacterFactory CharacterFactory;
    public WorldInputControl WorldInput;
    public MessageDisplayControl LoadGamePanel;
    public MenuControl LoadConfirmation;
    public MenuControl MainMenuPanel;
    public GameObject GameTitle;
    public GameObject TipsContainer;
    public WorldInputControl InputController;
    public Transform CombatMobList;

    [Header("Blueprints")]
    public GameObject CharacterBp;

    /// <summary>
    /// Save and Load share this field. Save refills it each time and Load replaces it with the
    /// file's contents, even when the file is then refused. The _serialize and _deserialize helpers
    /// work on it instead of taking parameters.
    /// </summary>
    WorldSave _worldSaveData = new WorldSave();

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Overwrites any earlier save of the same name. The optional wait box is shown only for the
    /// duration of the write, and a success message goes to the message history at the end.
    /// </summary>
    public void Save(string saveFileName, GameObject pleaseWaitBox = null)
    {
        if (pleaseWaitBox != null)
        {
            pleaseWaitBox.SetActive(true);
        }

        // For example, "quicksave" gives "saves/quicksave/". This is a relative path, so it
        // resolves against the process's current directory.
        string saveFileDirName = "saves/" + saveFileName + "/";
        // Emptying the folder first keeps the character files of members no longer in the party
        // from remaining beside the new ones.
        _clearSaveFile(saveFileDirName);

        // Stamps the save with a freshly constructed Version. Load builds its comparison value the
        // same way.
        _worldSaveData.ReleaseVersion = new Version();
        _worldSaveData.Homeworld = WorldData.WorldMap;
        _serializePlayerParty();
        _serializeEncounters();

		System.IO.FileInfo file = new System.IO.FileInfo("saves/" + saveFileName + "/world.json");
		// Creates the save folder, and saves/ as well when needed; this does nothing if the folder
		// already exists.
		file.Directory.Create();
        Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.Indented;
        var serializedSaveData = Newtonsoft.Json.JsonConvert.SerializeObject(_worldSaveData, formatting );
		System.IO.File.WriteAllText(file.FullName, serializedSaveData);

        // Character files are written after world.json. Load refuses the save as corrupt if any id
        // in the party list has no character file.
        _saveAllPartyMembers(saveFileName);

        if (pleaseWaitBox != null)
        {
            pleaseWaitBox.SetActive(false);
        }

        // These are the same UI steps as _CloseLoad. Each menu component is enabled but its object
        // hidden, the title and tips are hidden, and world input is turned back on.
        LoadGamePanel.enabled = true;
        LoadGamePanel.gameObject.SetActive(false);
        LoadConfirmation.enabled = true;
        LoadConfirmation.gameObject.SetActive(false);
        MainMenuPanel.enabled = true;
        MainMenuPanel.gameObject.SetActive(false);
        GameTitle.SetActive(false);
		TipsContainer.SetActive(false);
        InputController.enabled = true;

        MessageHistory.Instance.Record("Save Complete: " + saveFileName);
    }

    public void QuickSave()
    {
        Save("quicksave");
    }


    public void AutoSave()
    {
        Save("autosave");
    }

    /// <summary>
    /// Returns false and leaves the world untouched when the file is missing, unreadable, lacks any
    /// of its four top-level sections or a listed member's character file, or has a different major
    /// or minor version. Every exit, success or failure, closes the load UI.
    /// </summary>
    public bool Load(string saveFileName, GameObject pleaseWaitBox = null)
    {
        if (pleaseWaitBox != null)
        {
            pleaseWaitBox.SetActive(true);
        }

        var history = MessageHistory.Instance;

		string worldFilePath = "saves/" + saveFileName + "/world.json";
		if (!System.IO.File.Exists(worldFilePath))
		{
            history.Record("<color=red>Load failed!</color> The save file: '" + saveFileName + "' does not exist.");
            _CloseLoad(pleaseWaitBox);
			return false;
		}
		var fileData = System.IO.File.ReadAllText(worldFilePath);
		WorldSave saveData = null;
		try
		{
			saveData = Newtonsoft.Json.JsonConvert.DeserializeObject<WorldSave>(fileData);
		}
		catch (Newtonsoft.Json.JsonException)
		{
			// A malformed file gives no data, as an empty one does, and is refused as corrupt below.
		}
		// The ?? keeps _worldSaveData non-null whether deserializing threw or returned null, so
		// the checks below can read its fields.
		_worldSaveData = saveData ?? new WorldSave();

        // A null section means the file deserialized but is incomplete, and a listed member
        // without its character file cannot be rebuilt. Continuing would throw partway through
        // rebuilding the scene.
        if (_worldSaveData.ReleaseVersion == null || _worldSaveData.Homeworld == null || _worldSaveData.Party == null || _worldSaveData.EncounterList == null
            || _worldSaveData.Party.PartyMemberIdList.Exists(id => !System.IO.File.Exists("saves/" + saveFileName + "/characters/" + id + ".json")))
        {
            history.Record("<color=red>Load failed!</color> The save file is corrupt.");
            _CloseLoad(pleaseWaitBox);
            return false;
        }

        Version fileVersion = _worldSaveData.ReleaseVersion; 

        // Only major and minor are compared, so a build or revision difference still loads.
        if (!_isCompatibleVersion(fileVersion))
        {
            Version currentVersion = new Version();
            history.Record("<color=red>Load failed!</color> This save file (version " + fileVersion.ToString() + ") is incompatible with the current game version (" + currentVersion.ToString()+")");
            _CloseLoad(pleaseWaitBox);
            return false;
        }

        // Every check that can refuse the file has run before this point, and from here on the
        // scene is changed.
        WorldData.WorldMap = _worldSaveData.Homeworld;

		// Rebuilds the party from the character files and may create a new party object when none
		// exists. The party is therefore looked up again afterwards instead of being reused from
		// before.
		_deserializePlayerParty(saveFileName);
        Transform playerParty = _getPlayerParty();
        WorldInput.SetPlayerParty(playerParty.gameObject);

        // This chunk is read after Party.Deserialize has been applied to the party object. The
        // area drawn comes from that restored state.
        Vector2Int playerPartyChunkCoord = playerParty.GetComponent<WorldPlayerMover>().CurrentChunkCoord;

        WorldData.DrawLocalArea(playerPartyChunkCoord);

        _clobberOldEncounters(); // Wipe out encounter mobs remaining in the scene
        _deserializeEncounters();
        // Restore initiative to party and new mobs only
        _resetInitiative();

        // Re-enables the main menu option bound to E once a game has loaded.
        MainMenuPanel.EnableOption(KeyCode.E);

        _CloseLoad(pleaseWaitBox);
        history.Record("Load Complete: " + saveFileName);

        return true;
    }

    public void QuickLoad()
    {
        Load("quicksave");
    }

    /// <summary>
    /// Every Load exit goes through here, success or failure. The wait box is hidden first, and the
    /// remaining steps match the end of Save.
    /// </summary>
    void _CloseLoad(GameObject pleaseWaitBox)
    {
        if (pleaseWaitBox != null)
        {
            pleaseWaitBox.SetActive(false);
        }

        LoadGamePanel.enabled = true;
        LoadGamePanel.gameObject.SetActive(false);
        LoadConfirmation.enabled = true;
        LoadConfirmation.gameObject.SetActive(false);
        MainMenuPanel.enabled = true;
        MainMenuPanel.gameObject.SetActive(false);
        GameTitle.SetActive(false);
        TipsContainer.SetActive(false);
        InputController.enabled = true;

    }

    /// <summary>
    /// Rebuilds world turn order from scratch. ClearQueue runs, then Initialize clears again and
    /// resets the pending flag and turn count. Active world mobs are then enqueued in child order.
    /// RunNextTurn only sets a flag, so the first turn starts in the tracker's next Update.
    /// </summary>
    void _resetInitiative()
    {
        WorldInitiative.ClearQueue();
        WorldInitiative.Initialize();
        foreach (Transform mob in WorldMobList)
        {
            // Old encounter mobs are hidden and wait for their Destroy; they take no turns.
            if (mob.gameObject.activeSelf)
            {
                WorldInitiative.Enqueue(mob.gameObject);
            }
        }

        WorldInitiative.RunNextTurn();
    }

	/// <summary>
	/// Scans both the world party's children and CombatMobList, so player characters in the combat
	/// list are written as well. The error is only logged; Save still completes when no player is
	/// found.
	/// </summary>
	void _saveAllPartyMembers(string saveFileName)
	{
        Transform playerParty = _getPlayerParty();

        int playersFound = 0;

        foreach (Transform mob in playerParty)
        {
            if (CombatPlayerMover.IsPlayer(mob.gameObject))
            {
                playersFound++;
                _saveCharacter(mob.gameObject, saveFileName);
            }
        }

        foreach (Transform combatant in CombatMobList)
        {
            if (CombatPlayerMover.IsPlayer(combatant.gameObject))
            {
                playersFound++;
                _saveCharacter(combatant.gameObject, saveFileName);
            }
        }

        if (playersFound == 0)
        {
            Debug.LogError("No players in party to save??");
        }
	}

	/// <summary>
	/// Returns the first child of WorldMobList recognized as the player party, or null when there
	/// is none.
	/// </summary>
	Transform _getPlayerParty()
	{
		foreach (Transform mob in WorldMobList)
		{
			if (WorldPlayerMover.IsPlayerParty(mob.gameObject))
			{
                return mob;
			}
		}

        return null;
	}

    /// <summary>
    /// Each character goes to one file named by its CombatStats id. Two characters with the same id
    /// end up in the same file, and the last write wins.
    /// </summary>
    void _saveCharacter(GameObject character, string saveFileName)
    {
        string charIdString = character.GetComponent<CombatStats>().Id;
		var characterPath = "saves/" + saveFileName + "/characters/" + charIdString + ".json";

        System.IO.FileInfo file = new System.IO.FileInfo(characterPath);
        file.Directory.Create();

        var characterData = new CharacterSaveData();
        characterData.Serialize(character);
        Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.Indented;
        var serializedData = Newtonsoft.Json.JsonConvert.SerializeObject(characterData, formatting);

        System.IO.File.WriteAllText(file.FullName, serializedData);

        Debug.Log(character.name + " save complete");
    }

    /// <summary>
    /// Returns null when the file is missing. Load has already required every listed member's file
    /// to exist before _deserializePlayerParty calls this.
    /// </summary>
    private CharacterSaveData _loadCharacter(string fullCharacterPath)
    {
        if (!System.IO.File.Exists(fullCharacterPath))
        {
            return null;
        }

        var fileData = System.IO.File.ReadAllText(fullCharacterPath);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<CharacterSaveData>(fileData);
    }

	/// <summary>
	/// Each child is hidden before Destroy, because Unity destroys objects only at the end of the
	/// frame. Until then, code that checks activeSelf passes over them.
	/// </summary>
	void _clearPlayerParty(Transform playerParty)
    {
        foreach (Transform go in playerParty)
        {
            go.gameObject.SetActive(false);
            Destroy(go.gameObject);
        }
    }

	/// <summary>
	/// Instantiates the character blueprint, fills it from the saved data, and then has the factory
	/// redo its setup from the saved token data.
	/// </summary>
	Transform _buildCharacter(CharacterSaveData charData)
    {
		var newPlayer = Instantiate<GameObject>(CharacterBp);
		charData.Deserialize(newPlayer);
        
        CharacterFactory.ReInitSavedCharacter(newPlayer, charData.TokenData);
        
        return newPlayer.transform;
    }

	/// <summary>
	/// Deletes everything inside the folder but keeps the folder itself; a missing folder is a
	/// no-op. Files go before subfolders, and each subfolder is emptied by the recursive call
	/// before its own Delete.
	/// </summary>
	void _clearSaveFile(string filePath)
	{
		System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(filePath);

        if (!directory.Exists)
        {
            return;
        }

		System.IO.FileInfo[] Files = directory.GetFiles();
		System.IO.DirectoryInfo[] Dirs = directory.GetDirectories();

		// First, process all the files directly under this folder 
		foreach (System.IO.FileInfo fi in Files)
		{
			fi.Delete();
		}

		// Second, process all the sub-folders of this folder
		foreach (System.IO.DirectoryInfo dir in Dirs)
		{
			string subdir = dir.FullName;
			_clearSaveFile(subdir); // recursive call
			// Delete without the recursive flag needs an empty directory, which the call above has
			// just produced.
			dir.Delete();
		}

	}

	void _serializePlayerParty()
	{
        Transform playerParty = _getPlayerParty();
        _worldSaveData.Party = new PlayerPartySaveData();
        _worldSaveData.Party.Serialize(playerParty.gameObject);
    }

	/// <summary>
	/// Party.Deserialize is applied before the old members are destroyed, and the id list comes
	/// from the loaded save data. Each listed member is then rebuilt, added to the party control
	/// and deactivated, in list order.
	/// </summary>
	void _deserializePlayerParty(string saveFileName)
	{
        Transform playerParty = _getPlayerParty();
        if(playerParty == null)
        {
            playerParty = CharacterFactory.CreateEmptyPlayerParty().transform;
        }

        _worldSaveData.Party.Deserialize(playerParty.gameObject);
        List<string> idList = _worldSaveData.Party.PartyMemberIdList;
        _clearPlayerParty(playerParty);

        var partyControl = playerParty.GetComponent<PlayerPartyControl>();
        partyControl.ClearPartyLeader();
        partyControl.ResetPartyList();

        foreach (var memberId in idList)
		{
            var fullCharacterPath = "saves/" + saveFileName + "/characters/" + memberId + ".json";
            
			var characterData = _loadCharacter(fullCharacterPath);
            Transform mob = _buildCharacter(characterData);
			partyControl.AddPartyMember(mob.gameObject);
			mob.gameObject.SetActive(false);            
		}
	}

    /// <summary>
    /// Records each encounter mob's board coordinate, world position and GameObject name. The name
    /// is stored as EncounterName for the spawner to use when loading.
    /// </summary>
    public void _serializeEncounters()
    {
        _worldSaveData.EncounterList = new List<EncounterSaveData>();

        foreach (Transform mob in WorldMobList)
        {
            if (WorldMobMover.IsEncounterMob(mob))
            {
                EncounterSaveData encSave = new EncounterSaveData();

                WorldMobMover mover = mob.GetComponent<WorldMobMover>();
                encSave.BoardCoord = mover.CurrentBoardCoord;
                encSave.EncounterName = mob.gameObject.name;
                encSave.WorldPosition = mob.position;

                _worldSaveData.EncounterList.Add(encSave);
            }
        }
    }

    public void _deserializeEncounters()
    {
        if (_worldSaveData.EncounterList == null)
        {
            return;
        }

        // Each saved entry is passed to the spawner in the order it was saved.
        foreach (var encData in _worldSaveData.EncounterList)
        {
            EncounterSpawner.SpawnSerializedEncoutner(encData);
        }
    }

    /// <summary>
    /// Hiding before Destroy lets _resetInitiative's activeSelf test skip these mobs in the same
    /// frame.
    /// </summary>
    void _clobberOldEncounters()
    {
        foreach (Transform mob in WorldMobList)
        {
            if (WorldMobMover.IsEncounterMob(mob))
            {
                mob.gameObject.SetActive(false);
                Destroy(mob.gameObject);
            }
        }
    }

    /// <summary>
    /// For example, a file at 1.2.0 matches a game at 1.2.7, but a file at 1.3.0 does not.
    /// </summary>
    bool _isCompatibleVersion(Version fileVersion)
    {
        Version currentVersion = new Version();
        return (
            fileVersion.Major == currentVersion.Major &&
            fileVersion.Minor == currentVersion.Minor);
    }
}
