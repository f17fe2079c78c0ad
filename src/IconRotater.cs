/*
 * Spins the object about its z axis by a fixed step every frame.
 */
using UnityEngine;

public class IconRotater : MonoBehaviour {

	void Update () {
        // The step is 0.2 degrees per frame, so the spin speed follows the frame rate.
        transform.Rotate(0, 0, 0.2f);
	}
}
