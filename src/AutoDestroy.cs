/*
 * Destroys its GameObject once over a second has passed since its first Update.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour 
{
	public const float TimeToLive = 1f;
	
	float _start;
	
	void Update () 
	{
		if (_start == 0) {
			_start = Time.time;
		}
		
		if (Time.time - _start > TimeToLive) {
			Destroy(gameObject);
		}
	}
}
