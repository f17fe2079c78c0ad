/*
 * Ends a run and offers a restart. RunGameOver deactivates the world grid, the combat grid and the
 * interface objects, then puts a random taunt in GameOverText, while Update checks for Space on
 * every frame and reloads the active scene by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameOverControl : MonoBehaviour {
    public UnityEngine.UI.Text GameOverText;
    public GameObject WorldGrid;
    public GameObject CombatGrid;
    public GameObject GameInterfaces;
    
    // Start is called before the first frame update
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        // Input is polled whenever this component is enabled, so Space restarts the scene even
        // before RunGameOver has run.
        _handleInput();
    }

    public void RunGameOver() {
       // Stop all gameplay functions
       WorldGrid.SetActive(false);
       CombatGrid.SetActive(false);
       GameInterfaces.SetActive(false);

       GameOverText.text = _getRandomMessage();
    }

    private string _getRandomMessage() {
        // The integer overload of Range excludes its maximum, so roll is 1 to 13 and each case can
        // be reached, while the default branch is never hit.
        int roll = Random.Range(1, 14);

        switch (roll) {
            case 1:
                return "GAME OVER!";
            case 2:
                return "YOU DIED!";
            case 3:
                return "TPK!!";
            case 4:
                return "YOU LOSE!";
            case 5:
                return ":(";
            case 6:
                return "YOU FAILED!";
            case 7:
                return "EVERYONE IS DEAD";
            case 8:
                return "DISAPPOINTING";
            case 9:
                return "BAD ENDING";
            case 10:
                return "WHY??";
            case 11:
                return "NOPE";
            case 12:
                return "REROLL.";
            case 13:
                return "MUAHAHAHAHA!";
            default:
                return "GAME OVER";
        }
        
    }

    private void _handleInput() {
        // Press space to restart the game
        if (Input.GetKeyDown(KeyCode.Space)) {
            Scene scene = SceneManager.GetActiveScene();
            // Reloading rebuilds the scene from its saved state, which brings the deactivated
            // grids and interfaces back.
            SceneManager.LoadScene(scene.name);
        }
    }
}
