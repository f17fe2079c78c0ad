/*
 * Collects the party leader's name. On enable it focuses and clears the text field. On submit it
 * either shows an error box or stores the name and moves on to the attribute menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CharacterNamer : MonoBehaviour
{
  public PlayerCharacterFactory CharacterFactory;
  public InputField NameTextField;
  public MessageDisplayControl BadNameBox;
  public MessageDisplayControl CharacterCreator;
  public MainMenuControl MainMenu;
  public MenuControl AttributeMenu;
  void Start()
  {
    
  }

  // Update is called once per frame
  void Update()
  {
    
  }

  void OnEnable() 
  {
      EventSystem.current.SetSelectedGameObject(NameTextField.gameObject);
      NameTextField.OnPointerClick(new PointerEventData(EventSystem.current));
      NameTextField.text = "";
  }

  public void SetPartyLeaderName()
  {
    string newName = NameTextField.text;
    // Only the exact empty string is rejected; a name of spaces alone passes.
    if (newName == "")
    {
      BadNameBox.gameObject.SetActive(true);
      BadNameBox.Setup(gameObject);
      gameObject.SetActive(false);
      return;
    }

    CharacterFactory.NewCharacterName = newName;

    CharacterCreator.gameObject.SetActive(false);

    AttributeMenu.gameObject.SetActive(true);
    // The attribute options are built before the menu itself is set up.
    AttributeMenu.GetComponent<AttributeSelectMenuControl>().Setup();
    AttributeMenu.SetupMenu(gameObject, null, false);
    gameObject.SetActive(false);
  }
}
