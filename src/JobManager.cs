using UnityEngine;

/// <summary>
/// The host MonoBehaviour whose StartCoroutine runs every Job. It lives on its own GameObject, kept across
/// level loads, so jobs are not stopped when the object that started them is destroyed.
/// </summary>
public class JobManager : MonoSingleton<JobManager>
{
}
