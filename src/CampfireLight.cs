/*
 * Keeps a light and minimum and maximum bounds; Start and Update are empty.
 */
using UnityEngine;

public class CampfireLight : MonoBehaviour
{
	public Light lightComp;
	public float Min;
	public float Max;

	private float _targetRange;

	void Start()
	{
	}

	void Update()
	{
	}
}
