/*
 * Steers the object this is attached to toward a target, either gliding there over several frames
 * or snapping there, while keeping its own z. Each Update first measures the 2D distance to the
 * target and then takes one step if a glide is active. Separately, it can save the main camera's
 * position and zoom and restore them once.
 */
using UnityEngine;

public class CameraCenter : MonoBehaviour
{
  private Transform Target;

  private bool _isMoving = false;
  private float _proximity;

  private Vector3 _initialOffset;
  private Vector3 _lastWorldPosition;
  private float _lastCamOrthographicSize;
  private bool _hasLastPosBeenSet;

  public void MoveToObject(Transform centerOnThis)
  {
    Target = centerOnThis;
    _initialOffset = transform.position - Target.position;
    // The glide stays active after arrival, with stepping paused within 0.0001 units, so the
    // object follows again if the target moves, until StopMoving or JumpToObject ends it.
    _isMoving = true;
  }

  public void JumpToObject(Transform centerOnThis)
  {
    Target = centerOnThis;
    _isMoving = false;

    Vector3 startingPosition = transform.position;
    Vector3 endingPosition = centerOnThis.position;
    endingPosition.z = startingPosition.z;

    transform.position = endingPosition;
  }

  public void SetLastWorldPosition()
  {
      _lastWorldPosition = Camera.main.transform.position;
      _lastCamOrthographicSize = Camera.main.orthographicSize;
      _hasLastPosBeenSet = true;
  }

  public void JumpToLastWorldPosition()
  {
    if (!_hasLastPosBeenSet) 
    {
      Debug.LogWarning("Attempting to move camera to last position, but it has not been set.");
      return;
    }

    // Clearing the flag makes the saved view single-use, so a second restore only logs a warning.
    _hasLastPosBeenSet = false;
    Camera.main.transform.position = _lastWorldPosition;
    Camera.main.orthographicSize = _lastCamOrthographicSize;
  }

  public void StopMoving()
  {
    _isMoving = false;
  }

  void MoveToTarget()
  {
    if (!_isMoving) return;

    if (_proximity < 0.0001) return;

    // Moves only towards the Target's position

    if (Target == null) return;
    // The step is half the keyboard pan speed per second; with a speed of 10 and a 0.02 s frame,
    // it is 0.1 units.
    float step = GameConfiguration.Instance.KeyboardPanSpeed / 2 * Time.deltaTime; // calculate distance to move
    float zVal = transform.position.z;

    transform.position = Vector2.MoveTowards(transform.position, Target.position, step);
    // MoveTowards works on Vector2, so the assignment above drops z to 0, and this line puts it
    // back.
    transform.position = new Vector3(transform.position.x, transform.position.y, zVal);
  }

  void setProximity()
  {
    if (Target == null) return;
    Vector2 target = new Vector2(Target.position.x, Target.position.y);
    Vector2 myPos = new Vector2(transform.position.x, transform.position.y);

    _proximity = Vector2.Distance(myPos, target);

  }


  void Start()
  {}

  void Update()
  {
    setProximity();
    MoveToTarget();
  }
}
