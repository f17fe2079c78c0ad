using UnityEngine;

public class CameraShake : MonoBehaviour
{	
	public float shakeAmount = 0.7f;
	public float decreaseFactor = 1.0f;
	
	Vector3 _originalPos;
	float _shakeDuration = 0.0f;
	bool _isShake = false;

	void Start()
	{}


	void Update()
	{
		_doShake();
	}

	[ContextMenu("Shake")]
	public void Shake()
	{
		// Shakes around the position at call time; calling again mid-shake keeps that rest point
		// rather than the jittered spot.
		if (!_isShake)
			_originalPos = transform.localPosition;
		_shakeDuration = 1f;
		_isShake = true;
	}

	void _doShake()
	{
		if (!_isShake) return;

		if (_shakeDuration > 0)
		{
			transform.localPosition = _originalPos + Random.insideUnitSphere * shakeAmount;
			// With decreaseFactor 1 a shake lasts about one second.
			_shakeDuration -= Time.deltaTime * decreaseFactor;
		}
		else
		{
			_shakeDuration = 0f;
			// The exact start position is restored when time runs out.
			transform.localPosition = _originalPos;
			_isShake = false;
		}
	}
}
