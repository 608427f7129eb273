/*
 * Draws every bullet of one code as a particle in a single pooled particle system, instead of one
 * object per bullet. Initialize takes effect only once: it takes the pooled instance, reads its
 * speed coefficient and captures one emitted particle as a template. AddBullet records timing and
 * endpoints, then either queues the bullet until its delay passes or creates it at once. Update
 * promotes due bullets, retires expired ones with a damage effect, and rewrites the system's
 * particles from the survivors. Clear returns the pooled object and destroys this GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletLifeParticle : MonoBehaviour
{
	private class BulletInfo
	{
		public long _createAt;

		public long _at;

		public Vector3 _currentPosition;

		public Vector3 _destination;

		public Transform _shotTransform;

		public Transform _targetTransform;

		public ParticleSystem.Particle particle;

		public long bulletLifeTime;

		public int particleIndex = -1;
	}

	private AttackerBattleMapObject m_owner;

	private float m_bulletSpeedMul;

	private ParticleSystem.Particle m_referenceParticle;

	private GameObject m_bulletParticleSystemObj;

	private bool m_particleSystemExist;

	private ParticleSystem m_particleSystem;

	private bool m_particleInited;

	private int m_code = -1;

	private HashSet<BulletInfo> m_bulletQueue = new HashSet<BulletInfo>();

	private HashSet<BulletInfo> m_activeBullet = new HashSet<BulletInfo>();

	public void Initialize(int in_code, AttackerBattleMapObject in_owner)
	{
		if (m_particleInited)
		{
			return;
		}
		// The flag is set before pooling, so a failed request is not retried by later calls.
		m_particleInited = true;
		m_code = in_code;
		m_owner = in_owner;
		m_bulletParticleSystemObj = ObjectsPool.instance.request_bullet_instance(m_code, "1", Vector3.zero, Quaternion.identity);
		if (m_bulletParticleSystemObj != null)
		{
			ObjectPropertiesCommon component = m_bulletParticleSystemObj.GetComponent<ObjectPropertiesCommon>();
			if (component != null)
			{
				m_bulletSpeedMul = component.BulletSpeedCoeff;
			}
			else
			{
				m_bulletSpeedMul = 0f;
			}
			m_particleSystem = m_bulletParticleSystemObj.GetComponent<ParticleSystem>();
			if (m_particleSystem != null)
			{
				m_particleSystemExist = true;
				// Emitting one particle and reading it back captures the system's default particle
				// settings; Clear then removes it.
				m_particleSystem.Emit(1);
				ParticleSystem.Particle[] array = new ParticleSystem.Particle[1];
				m_particleSystem.GetParticles(array);
				m_referenceParticle = array[0];
				m_particleSystem.Clear();
			}
			else
			{
				m_particleSystemExist = false;
			}
		}
	}

	public void AddBullet(long in_delay, long in_at, Vector3 in_currentPosition, Transform in_shotTransform, Vector3 in_destination, Transform in_targetTransform)
	{
		if (!m_particleSystemExist)
		{
			return;
		}
		long serverTime = MonoSingleton<SyncQueue>.get.serverTime;
		long createAt = serverTime + in_delay;
		BulletInfo bulletInfo = new BulletInfo();
		bulletInfo._createAt = createAt;
		bulletInfo._at = in_at;
		bulletInfo._currentPosition = in_currentPosition;
		bulletInfo._shotTransform = in_shotTransform;
		bulletInfo._destination = in_destination;
		bulletInfo._targetTransform = in_targetTransform;
		// Flight time shrinks by the speed coefficient: a window of 1000 with a coefficient of
		// 0.25 becomes 750, and _at moves to createAt + 750.
		long lifeTime = (long)((bulletInfo._at - bulletInfo._createAt) * Mathf.Clamp01(1f - m_bulletSpeedMul));
		bulletInfo.bulletLifeTime = lifeTime;
		bulletInfo._at = bulletInfo._createAt + lifeTime;
		// A zero or negative delay creates the bullet at once.
		if (in_delay > 0)
		{
			m_bulletQueue.Add(bulletInfo);
		}
		else
		{
			CreateBullet(bulletInfo);
		}
	}

	public void Clear()
	{
		Release();
		Object.Destroy(base.gameObject);
	}

	private void CreateBullet(BulletInfo in_bulletInfo)
	{
		m_activeBullet.Add(in_bulletInfo);
		m_particleSystem.Emit(1);
		in_bulletInfo.particle = m_referenceParticle;
		if (in_bulletInfo._shotTransform != null)
		{
			// _currentPosition stays at this launch point; the particle is interpolated from it
			// rather than moved step by step.
			in_bulletInfo._currentPosition = in_bulletInfo._shotTransform.position;
		}
		UpdateParticleByInfo(in_bulletInfo);
		if (MasterAudioConstants.SoundsEnabled())
		{
			MasterAudio.PlaySound3DAtVector3(m_code + ".bullet", in_bulletInfo._currentPosition);
		}
	}

	private void UpdateParticleByInfo(BulletInfo in_bulletInfo)
	{
		long serverTime = MonoSingleton<SyncQueue>.get.serverTime;
		long flightTime = in_bulletInfo._at - in_bulletInfo._createAt;
		long elapsedTime = serverTime - in_bulletInfo._createAt;
		// t is the fraction of the flight elapsed: for a bullet created at 1000 with _at 1500, at
		// 1250 t is 0.5 and the particle is halfway. Lerp clamps t at 1.
		float t = elapsedTime / (float)flightTime;
		in_bulletInfo.particle.position = Vector3.Lerp(in_bulletInfo._currentPosition, in_bulletInfo._destination, t);
		float angle;
		Vector3 axis;
		Vector3 in_direction = in_bulletInfo._destination - in_bulletInfo._currentPosition;
		GetRotateAxis(ref in_direction, out angle, out axis);
		in_bulletInfo.particle.rotation = angle;
		in_bulletInfo.particle.axisOfRotation = axis;
	}

	private void Update()
	{
		if (!m_particleSystemExist)
		{
			return;
		}
		long serverTime = MonoSingleton<SyncQueue>.get.serverTime;
		// A queued bullet whose window has already passed is dropped without a particle or damage
		// effect; either way, it leaves the queue.
		m_bulletQueue.RemoveWhere(delegate(BulletInfo bulletInfo)
		{
			if (bulletInfo._createAt <= serverTime)
			{
				if (serverTime < bulletInfo._at)
				{
					CreateBullet(bulletInfo);
				}
				return true;
			}
			return false;
		});
		// The array is sized for all active bullets, and paticleIndex counts only the survivors,
		// so SetParticles uses exactly that many.
		ParticleSystem.Particle[] array = new ParticleSystem.Particle[m_activeBullet.Count];
		int paticleIndex = 0;
		m_activeBullet.RemoveWhere(delegate(BulletInfo bulletInfo)
		{
			if (serverTime > bulletInfo._at)
			{
				if (m_owner != null)
				{
					m_owner.InstantiateDamageEffectAnyway(true, bulletInfo._currentPosition, bulletInfo._targetTransform);
				}
				return true;
			}
			UpdateParticleByInfo(bulletInfo);
			array[paticleIndex] = bulletInfo.particle;
			paticleIndex++;
			return false;
		});
		m_particleSystem.SetParticles(array, paticleIndex);
	}

	private void Release()
	{
		// Release also clears m_particleSystemExist, so AddBullet and Update do nothing
		// afterwards.
		if (m_bulletParticleSystemObj != null)
		{
			if (m_particleSystem != null)
			{
				m_particleSystem.Clear();
				m_particleSystem.time = 0f;
			}
			m_particleSystem = null;
			m_particleSystemExist = false;
			ObjectsPool.instance.disable_bullet(m_bulletParticleSystemObj, m_code, false);
			m_bulletParticleSystemObj = null;
		}
	}

	protected void GetRotateAxis(ref Vector3 in_direction, out float out_angle, out Vector3 out_axis)
	{
		Quaternion.LookRotation(in_direction).ToAngleAxis(out out_angle, out out_axis);
	}
}
