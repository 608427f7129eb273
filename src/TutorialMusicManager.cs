using System.Collections;
using UnityEngine;

/// <summary>
/// Music of the tutorial battles: tension (MusicManager's scan playlist) while the pirates are coming, battle
/// music when they attack. Each may start after a delay; a new call cancels the pending start of the previous
/// one. MusicManager switches the playlist and stops its base-music schedule.
/// </summary>
public class TutorialMusicManager : MonoSingleton<TutorialMusicManager>
{
	Job _musicJob;

	public void StartTensionMusic(float delay = 0f)
	{
		Play(false, delay);
	}

	public void StartPirateAttackMusic(float delay)
	{
		Play(true, delay);
	}

	void Play(bool attack, float delay)
	{
		JobHelper.kill_job(_musicJob);
		_musicJob = null;

		if (delay > 0f)
		{
			_musicJob = Job.make(PlayAfter(attack, delay), true);
		}
		else
		{
			ChangeMusic(attack);
		}
	}

	IEnumerator PlayAfter(bool attack, float delay)
	{
		yield return new WaitForSeconds(delay);
		ChangeMusic(attack);
	}

	static void ChangeMusic(bool attack)
	{
		if (attack)
		{
			MusicManager.get.StartBattleMusic();
		}
		else
		{
			MusicManager.get.StartScanMusic();
		}
	}

	protected override void OnDestroy()
	{
		JobHelper.kill_job(_musicJob);
		base.OnDestroy();
	}
}
