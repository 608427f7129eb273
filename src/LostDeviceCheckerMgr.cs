using System.Collections;
using UnityEngine;

// это синглтон мгр
// main logic is simple if texture exist - all resources exist
// create if it no exist
// use on different sceeans
// addtional method ShutDown

public class LostDeviceCheckerMgr : SubsystemMgrBase<LostDeviceCheckerMgr>
{
    /// <summary>
    /// Fired after the checker render texture was found lost and recreated.
    /// </summary>
    public System.Action RestoreAfterLostDevice = null;
    /// <summary>
    /// Fired once after MarkWhatCouldBeLostDevice, whether or not the device was actually lost.
    /// </summary>
    public System.Action CheckValidResourcesAfterPause = null;

	const RenderTextureFormat CheckerRenderTextureFormat = RenderTextureFormat.ARGB32;
	const int DepthBuffer = 0;

	const int RTT_SIZE = 32;
	Job m_lostDeviceCheckerMgrRoutineJob;


	RenderTexture m_checkerRenderTexture;

    bool m_needCheckLostDevice = false;
	bool m_needSecondRestore = false;

    public void Start()
	{
		SubsystemMgrBase<LostDeviceCheckerMgr>.Initialized = true;
		this.CreateOrRestoreCheckerRTTexture(true);

		// start routine
		m_lostDeviceCheckerMgrRoutineJob = Job.make(LostDeviceCheckerMgrRoutine());
	}

	public void ShutDown()
	{
		SubsystemMgrBase<LostDeviceCheckerMgr>.Initialized = false;

		this.ReleaseLostDeviceCheckerMgrRoutineJob();
		this.ReleaseCheckerRenderTexture();
	}

	void ReleaseLostDeviceCheckerMgrRoutineJob()
	{
		if (m_lostDeviceCheckerMgrRoutineJob != null)
		{
			m_lostDeviceCheckerMgrRoutineJob.kill();
			m_lostDeviceCheckerMgrRoutineJob = null;
		}
	}

	void ReleaseCheckerRenderTexture()
	{
		if (m_checkerRenderTexture != null)
		{
			m_checkerRenderTexture.Release();
			UnityEngine.Object.Destroy(m_checkerRenderTexture);
			m_checkerRenderTexture = null;
		}
	}

	public void MarkWhatCouldBeLostDevice()
	{
		if (SubsystemMgrBase<LostDeviceCheckerMgr>.Initialized)
		{
			m_needCheckLostDevice = true;
		}
	}

	// How it work
	//(1)Easy Check if Check RT still Exist
	//(2)If Not -> recreate RT and run LostDeviceRecreater (in case when we wake after Alt+Tab)
	IEnumerator LostDeviceCheckerMgrRoutine()
	{
		bool lostDeviceCaptured = false;
		while (true)
		{
			if(m_needCheckLostDevice || lostDeviceCaptured)
			{
				// The flag is read and cleared before the callbacks, so a mark set during them
				// triggers another pass on the next frame.
				bool needCheckAfterPause = m_needCheckLostDevice;
				m_needCheckLostDevice = false;

				// first restore width
				this.CreateOrRestoreCheckerRTTexture(lostDeviceCaptured);

				if(lostDeviceCaptured && RestoreAfterLostDevice != null)
				{
					fxLog.Debug(this, "LostDeviceCheckerMgrRoutine -> called RestoreAfterLostDevice");
					RestoreAfterLostDevice();
				}

				// when resume NOT alt+tab, and m_needCheckLostDevice == true then 
				if(needCheckAfterPause && CheckValidResourcesAfterPause != null)
				{
					fxLog.Debug(this,"LostDeviceCheckerMgrRoutine -> called CheckValidResourcesAfterPause");
					CheckValidResourcesAfterPause();
				}
			}

			yield return null;
			// The check runs after the yield, so a loss detected here is handled at the top of the
			// next iteration.
			lostDeviceCaptured = !this.RenderTextureIsCreated();
			if(lostDeviceCaptured)
			{
				fxLog.Debug(this,"Lost Device Captured");
			}
		}
	}

	/*
	UNITY BUG 710205
	in Unity 4.2.2 exist serious bug with RenderTextures that creaetId time is < 0
	if it happess Unity dont detect lost device(beacuse he think that RenderTexture
	don't exist at all
	*/

	bool RenderTextureIsCreated()
	{
		return m_checkerRenderTexture != null && m_checkerRenderTexture.IsCreated();
	}

	/// <summary>
	/// Passing false does nothing. Only a recreate releases the old texture and creates a new one.
	/// </summary>
	private void CreateOrRestoreCheckerRTTexture(bool recreateRenderTexture)
	{
		if (recreateRenderTexture)
		{
			this.ReleaseCheckerRenderTexture();

			// create RenderTexture with 32*32 without depth buffer
			m_checkerRenderTexture = new RenderTexture(RTT_SIZE, RTT_SIZE, DepthBuffer, CheckerRenderTextureFormat);
			m_checkerRenderTexture.Create();
			if(m_checkerRenderTexture != null && m_checkerRenderTexture.IsCreated())
			{
			    UnityEngine.Debug.LogWarning(("m_checkerRenderTexture  IS CREATED"));
			}
			else
			{
                UnityEngine.Debug.LogWarning(("m_checkerRenderTexture  IS  NOT CREATED"));
			}
		}
	}
}
