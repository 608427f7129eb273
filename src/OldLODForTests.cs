/*
 * Test harness that creates the job and camera singletons, then each frame maps the camera's
 * height percent to a PerformanceMonitor status.
 */
using UnityEngine;

public class OldLODForTests : MonoBehaviour
{
    
    public float lod0 = 0.50f;
    public float lod1 = 0.85f;
    public float lod2 = 0.95f;

    void Awake()
    {             
        JobManager.Create();
        GameCamera.Create();
        UpdateLODLevel();
    }

    void Update()
    {
        UpdateLODLevel();
    }

    void UpdateLODLevel()
    {
        if (GameCamera.isInstantinated)
        {
            float heightPercent = GameCamera.get.heightControl.HeightPercent;
            // Below lod0 gives 30 and anything higher gives 10; for example 0.3 gives 30 and 0.9
            // gives 10.
            if (heightPercent < lod0)
            {
                PerformanceMonitor.get.UpdateStatus( 30f);
            }
            else if (heightPercent < lod1)
            {
                PerformanceMonitor.get.UpdateStatus( 10f);
            }
            else
            {
                PerformanceMonitor.get.UpdateStatus( 10f);
            }
        }
    }
}
