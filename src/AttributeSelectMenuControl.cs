/*
 * Offers six characteristics as menu options and starts a new game once one is picked. Setup
 * builds the list and then fills the menu panel. A pick, either through a menu closure or by list
 * index, stores the aspect, calls the main menu's new game, and hides the main menu and this
 * panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AttributeSelectMenuControl : MonoBehaviour
{
  [Header("Set instance")]
  public MenuControl AspectPanelMenu;
  public MainMenuControl MainMenu;

  private List<Aspect> _availableAspectList;
  private Aspect _selectedAttribute;


  void Start()
  {
    
  }

  void Update()
  {
    
  }

  public void Setup()
  {
    _buildAvialableAspectList();
    _setUpAspectMenu();
  }

  /// <summary>
  /// Setup must run first so the list exists; an index outside 0 to 5 throws from the list indexer.
  /// </summary>
  public void AddAttributeAt(int listIndex)
  {
    Debug.Log("index: " + listIndex);
    _selectedAttribute = _availableAspectList[listIndex];
    StartGame();
  }

  public void AddAttribute(Aspect attribute)
  {
    _selectedAttribute = attribute;
    StartGame();
  }

  /// <summary>
  /// Null until an option has been picked.
  /// </summary>
  public Aspect GetSelectedAttribute()
  {
    return _selectedAttribute;
  }

  public void StartGame()
  {
    MainMenu.StartNewGame();
    MainMenu.gameObject.SetActive(false);
    gameObject.SetActive(false);
  }

  /// <summary>
  /// Each entry is a factory aspect merged with a second copy of itself, which doubles its numbers:
  /// Hearty's Hit Point Mod becomes 1 + 1 = 2.
  /// </summary>
  void _buildAvialableAspectList()
  {
    _availableAspectList = new List<Aspect>();
    _availableAspectList.Clear();

    Aspect hearty = AspectFactory.Hearty();
    hearty.Merge(AspectFactory.Hearty());
    _availableAspectList.Add(hearty);

    Aspect forehanded = AspectFactory.Forehanded();
    forehanded.Merge(AspectFactory.Forehanded());
    _availableAspectList.Add(forehanded);

    Aspect brawler = AspectFactory.Brawler();
    brawler.Merge(AspectFactory.Brawler());
    _availableAspectList.Add(brawler);

    Aspect heavyHanded = AspectFactory.HeavyHanded();
    heavyHanded.Merge(AspectFactory.HeavyHanded());
    _availableAspectList.Add(heavyHanded);

    Aspect evasive = AspectFactory.Evasive();
    evasive.Merge(AspectFactory.Evasive());
    _availableAspectList.Add(evasive);

    Aspect lightSleeper = AspectFactory.LightSleeper();
    lightSleeper.Merge(AspectFactory.LightSleeper());
    _availableAspectList.Add(lightSleeper);
  }

  void _setUpAspectMenu()
  {
    // Options are added only once; a later Setup rebuilds the list, but the menu keeps the actions
    // bound to the aspects from the first build.
    if (AspectPanelMenu.OptionTextList.Count > 0) return; // nothing to do

    for (int i = 0; i < _availableAspectList.Count; i++)
    {
      // Declared inside the loop so each closure captures its own aspect rather than the last one.
      Aspect newAspect = _availableAspectList[i];

      UnityAction closure = () => { AddAttribute(newAspect); };
      AspectPanelMenu.AddDynamicAction(closure, newAspect.ToString(), "AddAttribute(index: " + i + ", " + newAspect.Name + ")");
    }

  }

  void _closeAllMenus()
  {
  }
}
