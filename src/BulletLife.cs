/*
 * Plays one bullet against server time from SyncQueue. It waits until the delayed start, takes a
 * pooled bullet on the first active frame, and moves it each frame with the supplied movement
 * algorithm until server time passes _at or the battle ends. Destruction is one-way: it marks the
 * component destroyed and spawns a damage effect if a bullet was shown. A coroutine then waits the
 * bullet's destroy delay, returns it to the pool and destroys this GameObject. Initialize must run
 * before the first Update.
 */
using System.Collections;
using UnityEngine;

public class BulletLife : MonoBehaviour
{
	private long _createAt;

	private long _at;

	private int _code;

	private Vector3 _currentPosition;

	private Vector3 _destination;

	private ModelMovementAlgorithm _movementAlgorithm;

	private Transform _targetTransform;

	private Transform _shotTransform;

	private MapObject _owner;

	private GameObject _bullet;

	private bool _destroyed;

	private Job _destroyJob;

	public void Initialize(long delay, long at, int code, Vector3 position, Transform shotTransform, Vector3 destination, ModelMovementAlgorithm movementAlgorithm, Transform targetTransform, MapObject owner)
	{
		// The start time is the current server time plus the delay, in serverTime units.
		_createAt = MonoSingleton<SyncQueue>.get.serverTime + delay;
		_at = at;
		_code = code;
		_currentPosition = position;
		_shotTransform = shotTransform;
		_destination = destination;
		_movementAlgorithm = movementAlgorithm;
		_targetTransform = targetTransform;
		_owner = owner;
	}

	private void Update()
	{
		if (_destroyed)
		{
			return;
		}
		if (MonoSingleton<SyncQueue>.get.serverTime < _createAt)
		{
			return;
		}
		// Expiry is tested before creation, so a bullet whose window has already closed is never
		// spawned.
		if (MonoSingleton<SyncQueue>.get.serverTime > _at || MonoSingleton<App>.get.BattleMapView == null || MonoSingleton<App>.get.BattleMapView.BattleEnded)
		{
			DestroyBullet();
		}
		else if (!(_bullet != null) && !CreateBullet())
		{
			DestroyBullet();
		}
		else
		{
			MoveBullet();
		}
	}

	private Vector3 GetTargetPosition()
	{
		// Follows the target while its object is active; otherwise heads for the fixed
		// destination.
		if (_targetTransform != null && _targetTransform.gameObject.activeInHierarchy)
		{
			return _targetTransform.position;
		}
		return _destination;
	}

	private Quaternion GetRotationToTarget()
	{
		Vector3 forward = GetTargetPosition() - _currentPosition;
		return Quaternion.LookRotation(forward);
	}

	private void MoveBullet()
	{
		VectorQuaternionPair vectorQuaternionPair = _movementAlgorithm.Calculate(_at, GetTargetPosition(), _currentPosition, _bullet.transform.rotation, false, Vector3.zero);
		_currentPosition = vectorQuaternionPair.Vector;
		_bullet.transform.rotation = vectorQuaternionPair.Quaternion;
		_bullet.transform.position = _currentPosition;
	}

	private bool CreateBullet()
	{
		if (_owner.IsDestroyed)
		{
			return false;
		}
		_currentPosition = GetShotPosition();
		_bullet = ObjectsPool.instance.request_bullet_instance(_code, "1", _currentPosition, GetRotationToTarget());
		if (_bullet == null)
		{
			return false;
		}
		if (_owner != null && _owner.GameObject != null && MasterAudioConstants.SoundsEnabled())
		{
			MasterAudio.PlaySound3DAtTransformAndForget(_code + ".bullet", _owner.GameObject.transform);
		}
		ObjectPropertiesCommon component = _bullet.GetComponent<ObjectPropertiesCommon>();
		if (component != null)
		{
			// Shortens the remaining flight by the clamped speed coefficient: with 1000 left and a
			// coefficient of 0.25, _at moves 250 earlier.
			_at -= (long)((_at - MonoSingleton<SyncQueue>.get.serverTime) * Mathf.Clamp01(component.BulletSpeedCoeff));
		}
		return true;
	}

	private Vector3 GetShotPosition()
	{
		return (!(_shotTransform == null)) ? _shotTransform.position : _currentPosition;
	}

	private void DestroyBullet()
	{
		_destroyed = true;
		AttackerBattleMapObject attackerBattleMapObject = _owner as AttackerBattleMapObject;
		// No damage effect is spawned when no bullet was ever shown.
		if (attackerBattleMapObject != null && _bullet != null)
		{
			attackerBattleMapObject.InstantiateDamageEffectAnyway(true, _currentPosition, _targetTransform);
		}
		// _destroyed is set first so that Update ignores this component while the routine waits.
		_destroyJob = new Job(DestroyBulletRoutine());
	}

	private IEnumerator DestroyBulletRoutine()
	{
		long bulletDestroyDelay = 0L;
		ObjectPropertiesCommon prop = null;
		if (_bullet != null)
		{
			prop = _bullet.GetComponent<ObjectPropertiesCommon>();
			if (prop != null)
			{
				bulletDestroyDelay = (long)(prop.BulletDestroyDelay * 1000f);
			}
		}
		long startedAt = MonoSingleton<SyncQueue>.get.serverTime;
		// Even with zero delay, this yields until server time moves past the start.
		while (MonoSingleton<SyncQueue>.get.serverTime - startedAt <= bulletDestroyDelay)
		{
			yield return null;
		}
		_movementAlgorithm.Reset();
		if (_bullet != null)
		{
			ObjectsPool.instance.disable_bullet(_bullet, _code, false);
		}
		_bullet = null;
		Object.Destroy(base.gameObject);
	}
}
