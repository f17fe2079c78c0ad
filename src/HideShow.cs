/*
 * Hides an object by scaling it to zero and shows it by restoring a remembered scale. A zero
 * ShowScale at Start counts as unset and is replaced with the object's starting scale.
 */
using UnityEngine;

public class HideShow : MonoBehaviour
{
    public bool StartsHidden = true;
    public Vector3 ShowScale = Vector3.zero;

    public void Hide()
    {
        transform.localScale = Vector3.zero;
    }

    public void Show()
    {
        transform.localScale = ShowScale;
    }

    // Use this for initialization
    void Start()
    {
        if (ShowScale == Vector3.zero)
        {
            ShowScale = transform.localScale;
        }

        if (StartsHidden)
        {            
            Hide();
            return;
        }

        Show();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
