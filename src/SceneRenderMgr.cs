/*
 * Manages scene-wide rendering state: a directional shadow light, global shadow shader keywords
 * and the quality level, the skybox transform and layer, a few named scene groups, and a generated
 * helper object. Scene objects are located by name with GameObject.Find. The skybox and chess view
 * lookups run once, and their result is cached even when nothing was found. InitMgr must run
 * before SetShadowQuality for the light to be switched on or off. Each applied shadow change also
 * sets the shadow flags on WallRenderMgr and BackPlateRenderMgr. SetSkyboxPosition and the blur
 * mode share m_actualPosition and m_lockTransform, which decides whether a new position is applied
 * or only recorded.
 */
using UnityEngine;


public class SceneRenderMgr : SubsystemMgrBase<SceneRenderMgr> {

	public enum SHADOW_QUALITY_ENUM
	{
		NONE,
		SIMPLE,
		GOOD,
		EXCELLENT
	}
	
	const string MAIN_SCENE_DIRECTIONAL_LIGHT_NAME = "SceneMainLightForShadow";
	const string SHADOW_RECEIVE_GROUND_GLOBAL_KEYWORD = "SHADOW_RECEIVE_GROUND";
	const string SHADOW_RECEIVE_MAIN_GLOBAL_KEYWORD = "SHADOW_RECEIVE_MAIN";
	/// <summary>
	/// Indices into the project's quality-level list, passed to QualitySettings.SetQualityLevel;
	/// NONE uses level 0 instead.
	/// </summary>
	const int SHADOW_SIMPLE_INDEX = 6;
	const int SHADOW_GOOD_INDEX = 7;
	const int SHADOW_EXCELLENT_INDEX = 8;
	const string MAIN_SCENE_SKY_BOX_NAME = "skyboxIndexed";
	const string MAIN_SCENE_LAND_PARTICLE_GROUP_NAME = "LandParticleGroup";
	const string MAIN_PREVIEW_GROUP_NAME = "Preview";
	const string MAIN_SCENE_LAND_GRID_INEAR_NAME = "Land_GridInear";
	const string FAKE_BATTLE_HUD_NAME = "FakeBattleHudObject(generated)";
	
	SHADOW_QUALITY_ENUM m_currentShadowQuality;
	GameObject m_mainSceneDirectionalLight = null;
	Light m_lightComponent = null;
	bool m_isShadowsSelfReceive = false;
	bool m_isShadowsForUnitsEnable = false;
	bool m_skyboxInit = false;
	bool m_skyboxExist = false;
	/// <summary>
	/// While true, SetSkyboxPosition only records the position; blur mode sets this flag and
	/// restores the recorded position when it ends.
	/// </summary>
	bool m_lockTransform;
	int m_skyboxStartLayer = -1;
	Quaternion m_skyboxStartRotation;
	Vector3 m_actualPosition;
	GameObject m_skyboxObj;
	Transform m_skyboxTransform;
	bool m_chessViewInit;
	SceneChessViewController m_chessViewController;

	/// <summary>
	/// Guards against creating a second fake battle object on repeated activation.
	/// </summary>
	bool m_fakeBattleObjectIsActive;
	GameObject m_fakeBattleObject;
	
	public void InitMgr()
	{
		PrepareLight();
	}
	
	/// <summary>
	/// Runs once per instance, because the stored light object makes later calls return at once. A
	/// found light is used as it is. A missing one is created as a directional light rotated (45,
	/// 230, 0) and raised 10 units. Its culling mask is 1, which limits it to layer 0. Its shadow
	/// strength is converted from a percentage, so 60 becomes 0.6. In both cases the light ends up
	/// inactive until SetShadowQuality turns it on.
	/// </summary>
	void PrepareLight()
	{
		if (m_mainSceneDirectionalLight != null) {
			return;
		}
		
		GameObject sceneMainLight = GameObject.Find(MAIN_SCENE_DIRECTIONAL_LIGHT_NAME);
		if (sceneMainLight) {
			// If the named object exists but has no Light, both fields stay null and
			// SetShadowQuality leaves the light alone.
			if (sceneMainLight.light) {
				m_mainSceneDirectionalLight = sceneMainLight;
				m_lightComponent = sceneMainLight.light;
			} else {
				fxLog.Warn(this, "!!! Main directinal light object found. but is light component is empty !!!");
			}
		} else {
			fxLog.Warn(this, "Main directinal light object not found, create new");
		
			string directionalLightName = MAIN_SCENE_DIRECTIONAL_LIGHT_NAME + "(GENERATED)";
			m_mainSceneDirectionalLight = new GameObject(directionalLightName);
			m_mainSceneDirectionalLight.transform.Rotate(new Vector3(45, 230, 0));
			m_mainSceneDirectionalLight.transform.Translate(0, 10, 0);
			m_lightComponent = m_mainSceneDirectionalLight.AddComponent<Light>();
			m_lightComponent.type = LightType.Directional;
			m_lightComponent.shadowStrength = ConfigConstants.shadow_strength_in_persent / 100f;
			m_lightComponent.cullingMask = 1;
		}
		if (m_mainSceneDirectionalLight != null) {
			m_mainSceneDirectionalLight.SetActive(false);
		}
	}
	
	public bool IsShadowsSelfReceive
	{
		get
		{
			return m_isShadowsSelfReceive;
		}
	}
	
	public bool IsShadowsForUnitsEnable
	{
		get
		{
			return m_isShadowsForUnitsEnable;
		}
	}
	
	/// <summary>
	/// Returns early when all three values match the stored state. A fresh instance starts at NONE,
	/// false, false, so a first call with exactly those values applies nothing. Any other quality
	/// picks its level, with out-of-range values falling back to the SIMPLE index. It then forces
	/// the ground keyword on, sets the main keyword from the self-receive flag, enables the light
	/// with soft shadows and bias 0.1, and turns wall and back plate shadows on. NONE resets both
	/// flags, selects level 0 and turns all of that off.
	/// </summary>
	public void SetShadowQuality(SHADOW_QUALITY_ENUM in_type, bool in_isShadowsSelfReceive, bool in_isShadowsForUnitsEnable)
	{
		if (m_currentShadowQuality == in_type && m_isShadowsSelfReceive == in_isShadowsSelfReceive  && m_isShadowsForUnitsEnable == in_isShadowsForUnitsEnable)
		{
			return;
		}
		m_currentShadowQuality = in_type;
		if (in_type != SHADOW_QUALITY_ENUM.NONE)
		{
			m_isShadowsSelfReceive = in_isShadowsSelfReceive;
			m_isShadowsForUnitsEnable = in_isShadowsForUnitsEnable;
			
			switch (in_type)
			{
			case SHADOW_QUALITY_ENUM.SIMPLE:
				QualitySettings.SetQualityLevel (SHADOW_SIMPLE_INDEX, true);
				break;
			case SHADOW_QUALITY_ENUM.GOOD:
				QualitySettings.SetQualityLevel (SHADOW_GOOD_INDEX, true);
				break;
			case SHADOW_QUALITY_ENUM.EXCELLENT:
				QualitySettings.SetQualityLevel (SHADOW_EXCELLENT_INDEX, true);
				break;
			default:
				QualitySettings.SetQualityLevel (SHADOW_SIMPLE_INDEX, true);
				break;
			}

			SetShadowShaderKeyword (SHADOW_RECEIVE_GROUND_GLOBAL_KEYWORD, true);
			SetShadowShaderKeyword (SHADOW_RECEIVE_MAIN_GLOBAL_KEYWORD, in_isShadowsSelfReceive);
			
			// PrepareLight assigns the light component and its object together, so the object is
			// non-null whenever this check passes.
			if (m_lightComponent != null) {
				m_mainSceneDirectionalLight.SetActive(true);
				m_lightComponent.shadowBias = 0.1f;
				m_lightComponent.shadows = LightShadows.Soft;
			}

			WallRenderMgr.instance.CastShadows = true;
			WallRenderMgr.instance.ReceiveShadows = true;
			BackPlateRenderMgr.instance.ReceiveShadows = true;
		}
		else
		{
			m_isShadowsSelfReceive = false;
			m_isShadowsForUnitsEnable = false;
			
			QualitySettings.SetQualityLevel (0, true);
			
			SetShadowShaderKeyword (SHADOW_RECEIVE_GROUND_GLOBAL_KEYWORD, false);
			SetShadowShaderKeyword (SHADOW_RECEIVE_MAIN_GLOBAL_KEYWORD, false);
			if (m_mainSceneDirectionalLight != null) {
				m_mainSceneDirectionalLight.SetActive(false);
			}

			WallRenderMgr.instance.CastShadows = false;
			WallRenderMgr.instance.ReceiveShadows = false;
			BackPlateRenderMgr.instance.ReceiveShadows = false;
		}
	}

	/// <summary>
	/// Each keyword exists as an _ON/_OFF pair, and exactly one of the two is left enabled. For
	/// example, ("SHADOW_RECEIVE_MAIN", false) enables SHADOW_RECEIVE_MAIN_OFF and disables
	/// SHADOW_RECEIVE_MAIN_ON.
	/// </summary>
	static void SetShadowShaderKeyword(string in_keyword, bool in_isEnable)
	{
		string activeKeyword = in_keyword + (in_isEnable ? "_ON" : "_OFF");
		string disableKeyword = in_keyword + (in_isEnable ? "_OFF" : "_ON");
		Shader.EnableKeyword (activeKeyword);
		Shader.DisableKeyword (disableKeyword);
	}

	/// <summary>
	/// The lookup happens only once. If the object is missing at that moment, m_skyboxExist stays
	/// false and every later skybox call does nothing, even if the object appears later.
	/// </summary>
	void TryInitSkybox()
	{
		if (m_skyboxInit)
		{
			return;
		}
		m_skyboxInit = true;
		m_skyboxObj = GameObject.Find(MAIN_SCENE_SKY_BOX_NAME);
		if (m_skyboxObj != null)
		{
			m_skyboxExist = true;
			m_skyboxStartLayer = m_skyboxObj.layer;
			m_skyboxTransform = m_skyboxObj.transform;
			m_skyboxStartRotation = m_skyboxTransform.localRotation;
		}
		else 
		{
			fxLog.Warn(this, "!!! Cant FindObject skyboxIndexed for layer setup");
		}
	}

	public void SetSkyboxPosition(Vector3 in_position)
	{

		// Recorded before the lock check, so a position set during blur mode is the one restored
		// when blur mode ends.
		m_actualPosition = in_position;

		if (m_lockTransform)
		{
			return;
		}
		
		TryInitSkybox ();
		
		if (m_skyboxExist)
		{

			m_skyboxTransform.localPosition = in_position;

		}
	}
	
	/// <summary>
	/// Turning blur on moves the skybox to the given layer, saves its local position, pins it at
	/// the origin with a fixed rotation and locks it. Turning it off restores the starting layer,
	/// the saved or most recently set position, and the rotation captured at the first lookup, then
	/// unlocks it.
	/// </summary>
	public void SetupSkyboxBlurScreenMode(bool in_blurScreenModeOn, int in_layer = 0)
	{
		TryInitSkybox ();

		if (m_skyboxExist) {
			if(in_blurScreenModeOn) {
				SetLayerToSkyBoxObject(in_layer);
				m_actualPosition = m_skyboxTransform.localPosition;
				if (m_skyboxTransform != null)
				{
					m_skyboxTransform.localPosition = Vector3.zero;
					m_skyboxTransform.localRotation = Quaternion.Euler(0,270,235);
				}

				m_lockTransform = true;
			}
			else {
				SetLayerToSkyBoxObject(m_skyboxStartLayer);

				if (m_skyboxTransform != null)
				{
					m_skyboxTransform.localPosition = m_actualPosition;
					m_skyboxTransform.localRotation = m_skyboxStartRotation;
				}

				m_lockTransform = false;
			}
		}
	}
	
	void SetLayerToSkyBoxObject(int in_layer)
	{
		if (m_skyboxObj != null)
		{
			m_skyboxObj.layer = in_layer;
		}
	}
	
	public void PrepareLandParticle(bool in_isActive)
	{
		GameObject landParticleGroup = GameObject.Find(MAIN_SCENE_LAND_PARTICLE_GROUP_NAME);
		if (landParticleGroup != null) {
			landParticleGroup.SetActive(in_isActive);
		} else {
			fxLog.Warn(this, "!!! Cant FindObject "+MAIN_SCENE_LAND_PARTICLE_GROUP_NAME+" for land particle setup");
		}
	}
	
	public void SetActiveRenderToPreviewGroup(bool in_isActive)
	{
		// The Preview group must have at least one child, because only its first child is toggled.
		GameObject previewGroup = GameObject.Find(MAIN_PREVIEW_GROUP_NAME);
		if (previewGroup != null) {
			Transform previewHolder = previewGroup.transform.GetChild(0);
			previewHolder.gameObject.SetActive(in_isActive);
		} else {
			fxLog.Warn(this, "!!! Cant FindObject "+MAIN_PREVIEW_GROUP_NAME+" for preview setup");
		}
	}

	/// <summary>
	/// The lookup runs only on the first call. If the object or component is missing then, null is
	/// cached and returned from then on.
	/// </summary>
	public SceneChessViewController GetChessViewController()
	{
		if (!m_chessViewInit)
		{
			m_chessViewInit = true;
			GameObject landGridInear = GameObject.Find(MAIN_SCENE_LAND_GRID_INEAR_NAME);
			if (landGridInear != null) {
				m_chessViewController = landGridInear.GetComponent<SceneChessViewController>();
			} else {
				fxLog.Warn(this, "!!! Cant FindObject "+MAIN_SCENE_LAND_PARTICLE_GROUP_NAME+" for land particle setup");
			}
		}
		return m_chessViewController;
	}

	/// <summary>
	/// Calls that match the current state do nothing. A true call creates the object once, and a
	/// false call destroys it and clears the reference.
	/// </summary>
	public void ToggleFakeBattleHUDHandler(bool in_active)
	{
		if (in_active && !m_fakeBattleObjectIsActive)
		{
			m_fakeBattleObjectIsActive = true;
			m_fakeBattleObject = new GameObject(FAKE_BATTLE_HUD_NAME);
			m_fakeBattleObject.AddComponent<FakeSceneReplayStarter>();
		}
		if (!in_active && m_fakeBattleObjectIsActive)
		{
			m_fakeBattleObjectIsActive = false;
			if(m_fakeBattleObject != null)
			{
				GameObject.DestroyObject(m_fakeBattleObject);
				m_fakeBattleObject = null;
			}
		}

	}

}
