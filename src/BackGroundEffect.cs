/*
 * Endlessly recolours the GradationUI on this object: each pass picks one of colours 0 to 2 and
 * fades it to a random opaque colour, refreshing the UI each frame.
 */
using UnityEngine;
using uCPf;
using System.Collections;

[RequireComponent(typeof(GradationUI))]
public class BackGroundEffect : MonoBehaviour {
    [SerializeField] GradationUI gradationUI;
    void Start() {
        gradationUI = GetComponent<GradationUI>();
        StartCoroutine(ColorChanger());
    }

    IEnumerator ColorChanger() {
        while (true) {
            int vertex = Random.Range(0, 3);
            Color fromColor = gradationUI.colors[vertex];
            Color toColor = new Color(Random.value, Random.value, Random.value);
            float lerpTime = 0;
            // Color.Lerp clamps t at 1, so after about five seconds the colour reaches toColor and
            // the loop ends.
            while (gradationUI.colors[vertex] != toColor) {
                gradationUI.colors[vertex] = Color.Lerp(fromColor, toColor, lerpTime / 5f);
                lerpTime += Time.deltaTime;
                gradationUI.UpdateColors();
                yield return null;
            }
            yield return null;
        }
    }
}
