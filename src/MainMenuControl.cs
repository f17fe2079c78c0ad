using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Main menu. It starts a new world, opens the sound, input, save and load dialogs, and saves the
/// configuration on Escape. Option E is load.
/// </summary>
public class MainMenuControl : MonoBehaviour
{
    public WorldFactory WorldData;
    public PlayerCharacterFactory PlayerFactory;
    public Transform WorldMobParent;
    public InitiativeTracker WorldInitiative;

    public MenuControl ThisMenu;
    public MessageDisplayControl InputConfigMenu;
    public GameObject Title;
    public MusicController MusicCtl;
    public GameObject TipsContainer;
    
    // Sound menu options
    public MessageDisplayControl SoundConfigMenu;
    public VolumeSliderControl MasterVolumeCtl;
    public VolumeSliderControl MusicVolumeCtl;
    public VolumeSliderControl EffectsVolumeCtl;

    // Load Menu
    public MenuControl LoadConfirmDialog;

    // Save Menu
    public MessageDisplayControl SaveGameDialog;

    // Start is called before the first frame update
    private void Start()
    {
        // Absolutely must call before setup
        ThisMenu.SetupMenu(WorldData.gameObject, null, false);
        
        // Set the camera position from the world's spawn point
        Vector3 spawnPoint = WorldData.GetSpawnPoint();
        // Uses the same camera depth as StartNewGame and discards the spawn point's own z.
        spawnPoint.z = -10;

        Camera.main.transform.position = spawnPoint;

        MasterVolumeCtl.InitVolume();
        MusicVolumeCtl.InitVolume();
        EffectsVolumeCtl.InitVolume();
        
        // Disable 'load' until new game is generated (since this is a main menu scene)
        ThisMenu.DisableOption(KeyCode.E);
    }

    // Update is called once per frame
    private void Update()
    {
        _saveConfigOnMenuExit();
    }

    public void StartNewGame()
    {
        // Turn off title
        Title.SetActive(false);
        TipsContainer.SetActive(false);

        // Destroy existing mobs (if they exist) before Reinitializing
        foreach (Transform child in WorldMobParent)
        {
            // Destroy only takes effect at the end of the frame. Deactivating first hides the old
            // mobs and stops them at once.
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }

        // Reinitialize world pieces
        WorldInitiative.Initialize();
        // The seed is reset before the map is generated, so generation reads the fresh seed.
        Seed.Instance.ResetSeed();
        WorldData.GenerateNewWorldMap();
        WorldData.DrawWorldMap();

        GameObject partyObj = PlayerFactory.CreateFirstPlayerParty();

        Vector3 partyLocation = partyObj.transform.position;
        partyLocation.z = -10;
        Camera.main.transform.position = partyLocation;
        Camera.main.GetComponent<CameraCenter>().JumpToObject(partyObj.transform);

        MusicCtl.StartFirstSong();

        // Enable 'load' now that a game exists and is being played
        ThisMenu.EnableOption(KeyCode.E);

        // Close the menu
        ThisMenu.CloseMenu();
    }

    public void ExitGame()
    {
        Debug.LogWarning("Quitting.");
        Application.Quit();
    }

    public void ConfigureInput()
    {
        // Launch input configuration menu
        InputConfigMenu.gameObject.SetActive(true);
        // Dialogs get this object so that closing them re-enables this menu's controllers.
        InputConfigMenu.Setup(gameObject);

        // Disable self
        ThisMenu.enabled = false;
    }

    public void ConfigureSound()
    {
        SoundConfigMenu.gameObject.SetActive(true);
        SoundConfigMenu.Setup(gameObject);

        // Disable self
        ThisMenu.enabled = false;
    }

    public void LoadGameOption()
    {
        LoadConfirmDialog.gameObject.SetActive(true);
        // endTurn is false, so closing the load dialog does not end a turn.
        LoadConfirmDialog.SetupMenu(this.gameObject, null, false);

        ThisMenu.enabled = false;
    }

    public void SaveGameOption()
    {
        SaveGameDialog.gameObject.SetActive(true);
        SaveGameDialog.Setup(this.gameObject);
        SaveMenuController smc = SaveGameDialog.GetComponent<SaveMenuController>();
        smc.PopulateFileNameList();

        ThisMenu.enabled = false;
    }

    private void _saveConfigOnMenuExit()
    {
        // Config is saved only while this menu is enabled, not while a dialog it opened is
        // enabled.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Only save if menu is turned on
            if (!ThisMenu.enabled)
            {
                return;
            }
            
            GameConfiguration.Instance.Save();
        }
    }
}
