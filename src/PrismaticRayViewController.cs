/*
 * Runs the look and sound of a prismatic ray: Awake instantiates the core prefab under CoreRoot,
 * copies its materials and builds a pool of multi-target rays laid out on a circle. Public setters
 * only record target values for power, sound and charge, and Update eases the current values
 * toward them each frame while also scrolling textures, turning the glow to face the camera and
 * spinning the petal rotator. In single-target mode the core's own laser group is aimed at one
 * point. In multi-target mode RefreshMultiAttackTargets pairs pooled PrismaticSimpleRay objects
 * with MapObjects. A static set of enabled controllers lets the static methods apply a global
 * volume multiplier and sound fades to every instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrismaticRayViewController : EffectsControllerBase {
    /// <summary>
    /// Uniform scale of the instantiated core. Ray lengths are divided by it so they still span
    /// world distances, and the damage particle's base start size is multiplied by it.
    /// </summary>
    public float CoreScale = 1;

    public GameObject PrismaticRayViewPropHolderObj;
    public Transform CoreRoot;
    public Transform LightingParticleTransform;
    public Transform RotatorTransform;
    /// <summary>
    /// SetChargeValue moves every petal along local z, from PetalMaxOffset at charge 0 to zero at
    /// charge 1.
    /// </summary>
    public Transform[] PetalTransformArray;

    /// <summary>
    /// These are filled from renderer.material, which gives this object its own material instances,
    /// so colour, offset and render-queue changes stay local to it.
    /// </summary>
    private Material m_outerRayMaterial;
    private Material m_inearRayMaterial;
    private Material m_startRayMaterial;
    private Material m_coreMaterial;
    private Material m_coreCenterMaterial;
    private Material m_coreGlowMaterial;
    private Material m_oreolFronFaceRayMaterial;
    private Material m_oreolBackFaceRayMaterial;
    private Material m_oreolGlowMaterial;
    /// <summary>
    /// Made in PopulateMultitargetRays with new Material and handed to every multi ray, so one
    /// colour or offset change reaches all of them.
    /// </summary>
    private Material m_multiCoreMaterial;
    private Material m_multiOuterRayMaterial;

    private int m_tintColorShaderPropID;

    private Transform m_cameraTransform;
    private Transform m_glowTransform;

    /// <summary>
    /// The damage particle's start size at power 0, already multiplied by CoreScale.
    /// SetRayWideByPower scales from this stored value, so repeated calls each frame do not
    /// compound.
    /// </summary>
    private float m_startParticleSize;

    private PrismaticRayViewCoreHolder m_coreHolder;
    private PrismaticRayViewControllerPropHolder m_prop;

    /// <summary>
    /// Scrolling texture offsets. Each subtracts 1 once it passes 1, which keeps it near the 0..1
    /// range.
    /// </summary>
    private float m_correntCoreOffset = 0;
    private float m_correntRayOffset = 0;

    private float m_currentRotatorSpeed = 0;
    /// <summary>
    /// Rotation measured in turns: 0.25 becomes 90 degrees about the up axis.
    /// </summary>
    private float m_currentRotatorValue;

    private float m_currentOreolRotationSpeed;
    private float m_currentOreolRotationValue;

    /// <summary>
    /// The target is 0, 0.5 or 1 depending on the overheat level. The current value eases toward it
    /// in Update.
    /// </summary>
    private float m_currentTargetPowerValue = 1.0f;
    private float m_currentPowerValue = 1.0f;

    private float m_currentTargetChargeValue = 0;
    private float m_currentChargeValue = 0;
    /// <summary>
    /// While false, Update keeps easing m_currentChargeValue toward the target. It goes back to
    /// true once the value snaps to the target.
    /// </summary>
    private bool m_targetChargeValueReached = true;

    private float m_currentTargetSoundValue = 0;
    private float m_currentSoundValue = 0;

    /// <summary>
    /// Shared by all instances. The set holds enabled controllers so that the static volume and
    /// fade methods can reach them.
    /// </summary>
    private static float m_globalVolumeMul = 1.0f;
    private static HashSet<PrismaticRayViewController> m_audioSourceSet = new HashSet<PrismaticRayViewController>();
    private AudioSource m_coreAttackPowerSound;
    private bool m_soundPlayed;

    private ParticleSystem m_damageEffectParticle;

    private ParticleSystem m_customCoreEffectParticle;

    private bool m_isAttackNow;

    private bool m_isMultiTargetMode;

    /// <summary>
    /// Every ray is either in this free pool or a value in the pair dictionary, never both; each
    /// method that moves a ray updates both collections.
    /// </summary>
    private HashSet<PrismaticSimpleRay> m_freeMultitragetRaysPool = new HashSet<PrismaticSimpleRay>();
    private Dictionary<MapObject, PrismaticSimpleRay> m_TargetRayPairDictionary = new Dictionary<MapObject, PrismaticSimpleRay>();

    private void Awake()
    {
        // Falls back to the first entry of Camera.allCameras when the GameCamera singleton does
        // not exist. OnGUISetupImpl may replace this camera later.
        if (MonoSingleton<GameCamera>.isInstantinated) {
            m_cameraTransform = MonoSingleton<GameCamera>.get.viewControl.mainCamera.transform;
        }
        else {
            m_cameraTransform = Camera.allCameras[0].transform;
        }

        // This can be null. SetActiveToCustomCoreParticle checks for that before touching it.
        m_customCoreEffectParticle = CoreRoot.gameObject.GetComponent<ParticleSystem>();

        m_prop = PrismaticRayViewPropHolderObj.GetComponent<PrismaticRayViewControllerPropHolder>();

        // The core copy is parented under CoreRoot with identity rotation, zero local position and
        // a scale of CoreScale.
        GameObject newCore = Instantiate(m_prop.PrismaticRayViewCoreHolderObj) as GameObject;
        newCore.transform.parent = CoreRoot;
        newCore.transform.localRotation = Quaternion.identity;
        newCore.transform.localScale = Vector3.one * CoreScale;
        newCore.transform.localPosition = Vector3.zero;

        m_coreHolder = newCore.GetComponent<PrismaticRayViewCoreHolder>();

        m_tintColorShaderPropID = Shader.PropertyToID("_TintColor");

        m_glowTransform = m_coreHolder.CoreGlowObj.transform;
        m_coreAttackPowerSound = GetComponent<AudioSource>();

        m_damageEffectParticle = m_coreHolder.DamageEffectTransform.gameObject.GetComponent<ParticleSystem>();
        m_startParticleSize = m_damageEffectParticle.startSize * CoreScale;

        // This must run before FindSetupElementMaterials, which colours m_multiOuterRayMaterial,
        // the material this call creates.
        PopulateMultitargetRays(newCore.transform);

        FindSetupElementMaterials();
    }

    private void OnEnable()
    {
        // Registers the controller in the static set so that global volume and fade calls reach
        // it. It also starts with the custom core particle's emission off.
        UpdatePrismaticSoundVolume();
        m_audioSourceSet.Add(this);

        SetActiveToCustomCoreParticle(false);
    }

    private void OnDisable()
    {
        // Stops the sound and unregisters the controller, so static calls skip disabled
        // controllers.
        m_coreAttackPowerSound.Stop();
        m_audioSourceSet.Remove(this);

        SetActiveToCustomCoreParticle(false);
    }

    private void Update()
    {
        float dt = Time.deltaTime;

        // Core texture scroll. At the default speed of 0.2, one full loop of the texture takes
        // about 5 seconds.
        m_correntCoreOffset += dt * m_prop.CoreOffsetSpeed;

        if (m_correntCoreOffset > 1) {
            m_correntCoreOffset--;
        }

        Vector2 offset = new Vector2(m_correntCoreOffset, 0);

        // Only the visible core's material is scrolled.
        if (m_isMultiTargetMode) {
            m_multiCoreMaterial.mainTextureOffset = offset;
        }
        else {
            m_coreMaterial.mainTextureOffset = offset;
        }

        TransformHelper.RotateBillboard(m_glowTransform, m_cameraTransform);

        // Ray textures scroll only while attacking, and the offset is negated. The oreol spins
        // only in single-target mode.
        if (m_isAttackNow) {
            m_correntRayOffset += dt * m_prop.RayOffsetSpeed;

            if (m_correntRayOffset > 1) {
                m_correntRayOffset--;
            }

            offset = new Vector2(-m_correntRayOffset, 0);

            if (!m_isMultiTargetMode) {
                RotateRayOreol(dt);

                m_outerRayMaterial.mainTextureOffset = offset;
            }
            else {
                m_multiOuterRayMaterial.mainTextureOffset = offset;
            }
        }

        // Exponential easing: each frame closes about 1.5*dt of the gap. Pitch runs from 1 at
        // power 0 to 1.5 at power 1.
        m_currentPowerValue = Mathf.Lerp(m_currentPowerValue, m_currentTargetPowerValue, dt * 1.5f);
        m_coreAttackPowerSound.pitch = 1f + (m_currentPowerValue / 2);
        SetVisualPowerEffect(m_currentPowerValue);

        float ds = PureGUI.PureTimer.DeltaTime;

        // Sound eases on PureGUI's timer rather than Time.deltaTime. It fades twice as fast while
        // not attacking, at a rate of 3 instead of 1.5.
        m_currentSoundValue = Mathf.Lerp(m_currentSoundValue, m_currentTargetSoundValue, ds * (m_isAttackNow ? 1.5f : 3f));
        UpdatePrismaticSoundVolume();

        if (!m_targetChargeValueReached) {
            // The Lerp factor is capped at 1, so a long frame lands on the target at most.
            float pDt = Mathf.Min(dt * 1.5f, 1f);
            float nextChargeValue = Mathf.Lerp(m_currentChargeValue, m_currentTargetChargeValue, pDt);
          
            //Ensure that value reaches target charge value
            if (Mathf.Abs(nextChargeValue - m_currentTargetChargeValue) < 0.01f) {
                nextChargeValue = m_currentTargetChargeValue;
                m_targetChargeValueReached = true;
            }

            SetChargeValue(nextChargeValue);
        }

        RotatePetalRotator(dt);
    }

    public override void OnGUISetupImpl(MapObject in_logicMapObject)
    {
        // A PureGUI camera, if one exists, replaces the camera used for billboards. A null or
        // non-PrismaticRay object gives single-target mode.
        base.OnGUISetupImpl(in_logicMapObject);

        if (PureGUI.PureCamera.IsInstantiated) {
            m_cameraTransform = PureGUI.PureCamera.Instance.camera.transform;
        }

        PrismaticRay logicObj = in_logicMapObject as PrismaticRay;

        bool m_isMultiAttack = logicObj == null ? false : logicObj.IsMultitargetingEnabled();

        SetAttackMode(m_isMultiAttack);
    }

    /// <summary>
    /// Records the target sound level for Update to fade toward. Turning the attack off also
    /// returns every multi-target ray to the pool. The laser group is toggled only in single-target
    /// mode.
    /// </summary>
    public void SetActiveAttack(bool in_active)
    {
        if (in_active) {
            m_currentTargetSoundValue = 1;
        }
        else {
            m_currentTargetSoundValue = 0;
            ClearMultiAttackTargets();
        }

        if (!m_isMultiTargetMode) {
            m_coreHolder.LaserGroupTransform.gameObject.SetActive(in_active);
        }

        SetActiveToCustomCoreParticle(in_active);

        m_isAttackNow = in_active;
    }

    public void UpdatePrismaticSoundVolume()
    {
        // Playback starts once both the current and the target level are above 0. It stops only
        // when the target is 0 and the current level has fallen below 0.1, so a fade-out stays
        // audible until it is near silence. For example, with a target of 0 and a current level of
        // 0.05, playback stops.
        if (m_currentSoundValue > 0 && !m_coreAttackPowerSound.isPlaying && m_currentTargetSoundValue > 0) {
            m_coreAttackPowerSound.Play();
        }

        if (m_currentSoundValue < 0.1f && m_coreAttackPowerSound.isPlaying && m_currentTargetSoundValue == 0) {
            m_coreAttackPowerSound.Stop();
        }

        float volume = m_currentSoundValue * m_globalVolumeMul;

        m_coreAttackPowerSound.volume = volume;
    }

    public void ForceSetTargetSoundValue(float in_targetValue)
    {
        // This has an effect only while attacking, so a fade-in cannot start sound on an idle ray.
        if (m_isAttackNow) {
            m_currentTargetSoundValue = in_targetValue;
        }
    }

    public void RotateAndScaleRaysToTarget(Vector3 in_targetPosition)
    {
        // Single-target mode stretches the ray group's z scale to the distance divided by
        // CoreScale. For example, a distance of 10 with CoreScale 2 gives a local z of 5.
        // Multi-target mode ignores in_targetPosition, and each paired ray aims at its own damage
        // point.
        if (!m_isMultiTargetMode) {
            Vector3 newlaserRayScale = Vector3.one;
            newlaserRayScale.z = Vector3.Distance(in_targetPosition, m_coreHolder.LaserRayGroupTransform.position);
            m_coreHolder.LaserRayGroupTransform.localScale = newlaserRayScale / CoreScale;

            Vector3 toTargetVector = m_coreHolder.LaserRayGroupTransform.position - in_targetPosition;
            Quaternion rot = Quaternion.LookRotation(-toTargetVector);

            TransformHelper.RotateLaserGroupBillboardWithLocalRotation(m_coreHolder.LaserGroupTransform, m_cameraTransform, rot);
        }
        else {
            foreach(var raypair in m_TargetRayPairDictionary) {
                PrismaticSimpleRay ray = raypair.Value;
                
                ray.UpdateTransform(CoreScale, m_cameraTransform);
            }
        }
    }

    public void SetVisualPowerEffectTargetValue(OverheatLevel in_level)
    {
        // Any other level leaves the current target unchanged.
        switch (in_level) {
        case OverheatLevel.no_over_heat:
            m_currentTargetPowerValue = 0.0f;

            break;
        case OverheatLevel.overheat1:
            m_currentTargetPowerValue = 0.5f;

            break;
        case OverheatLevel.overheat2:
            m_currentTargetPowerValue = 1.0f;
            break;
        }
    }

    public void SetAttackMode(bool in_isMultiTarget)
    {
        // Swaps which core object is visible. Rays that are already assigned are left as they are.
        m_isMultiTargetMode = in_isMultiTarget;

        m_coreHolder.MultiCoreObj.SetActive(in_isMultiTarget);
        m_coreHolder.CoreObj.SetActive(!in_isMultiTarget);
    }

    private void PopulateMultitargetRays(Transform in_newCoreTransform)
    {
        // The base material comes from the holder prefab's child named LASER_GROUP_NAME. One copy
        // of it is shared by all multi rays.
        Material baseMaterial = m_prop.PrismaticRayViewMultitargetRayHolderObj.transform.
                                FindChild(PrismaticSimpleRay.LASER_GROUP_NAME).gameObject.renderer.sharedMaterial;

        m_multiOuterRayMaterial = new Material(baseMaterial);

        // Rays are spaced evenly on a circle in the XZ plane. For example, a count of 4 and a
        // radius of r give (r,0,0), (0,0,r), (-r,0,0) and (0,0,-r). A count of 0 creates no rays.
        float angleStep = Mathf.PI * 2 / m_prop.MultiCoreCount;

        for (int i = 0; i < m_prop.MultiCoreCount; i++) {

            float curAngl = angleStep * i;

            Vector3 localPosition = new Vector3(m_prop.MultiCoreRadius * Mathf.Cos(curAngl), 0,
                                                m_prop.MultiCoreRadius * Mathf.Sin(curAngl));

            PrismaticSimpleRay newRay = new PrismaticSimpleRay();

            m_freeMultitragetRaysPool.Add(newRay);

            newRay.InitRay(
                m_prop.PrismaticRayViewMultitargetRayHolderObj, 
                in_newCoreTransform,
                localPosition,
                m_multiOuterRayMaterial);
        }
    }

    public void RefreshMultiAttackTargets(HashSet<MapObject> in_targets)
    {
        // Stale pairs are collected first because the dictionary cannot be changed while it is
        // being enumerated. They are then released to the pool before any new targets are paired.
        HashSet<MapObject> toRemoveObjectSet = new HashSet<MapObject>();

        foreach(var raypair in m_TargetRayPairDictionary) {
            if (!in_targets.Contains(raypair.Key)) {
                toRemoveObjectSet.Add(raypair.Key);
            }
        }

        foreach(var item in toRemoveObjectSet) {
            PrismaticSimpleRay freeRay = m_TargetRayPairDictionary[item];
            m_freeMultitragetRaysPool.Add(freeRay);
            freeRay.Clear();

            m_TargetRayPairDictionary.Remove(item);
        }

        foreach(var item in in_targets) {
            // Targets that are already paired keep their ray. Targets without a DamagePoint get
            // none.
            if (m_TargetRayPairDictionary.ContainsKey(item) || item.DamagePoint == null) {
                continue;
            }

            // Takes any free ray; with more targets than MultiCoreCount the pool is empty and
            // the remaining targets get no ray.
            var enumerator = m_freeMultitragetRaysPool.GetEnumerator();
            if (!enumerator.MoveNext()) {
                break;
            }
            PrismaticSimpleRay ray = enumerator.Current;

            m_freeMultitragetRaysPool.Remove(ray);

            m_TargetRayPairDictionary.Add(item, ray);

            ray.SetTarget(item.DamagePoint);
        }
    }

    public void ClearMultiAttackTargets()
    {
        foreach(var item in m_TargetRayPairDictionary) {
            PrismaticSimpleRay freeRay = item.Value;

            // Each ray goes back to the pool and is hidden before the dictionary is emptied, which
            // keeps the pool/dictionary rule.
            m_freeMultitragetRaysPool.Add(freeRay);
            freeRay.Clear();
        }

        m_TargetRayPairDictionary.Clear();
    }

    private void SetVisualPowerEffect(float in_power)
    {
        // This runs every frame from Update with the eased power. Oreol speed, ray widths and
        // colours all follow power in the range 0..1.
        m_currentOreolRotationSpeed = Mathf.Lerp(m_prop.OreolMinRotationSpeed, m_prop.OreolMaxRotationSpeed, in_power);

        SetRayWideByPower(in_power);
        SetGlobalColorByPower(in_power);
    }

    private void SetRayWideByPower(float in_power)
    {
        // With a LaserRayGroupWideScale of 2 and power 0.5, the outer ray's y scale and the
        // particle size are both multiplied by 1.5.
        float rayScale = Mathf.Lerp(1, m_prop.LaserRayGroupWideScale, in_power);

        m_coreHolder.OuterRayObj.transform.localScale = new Vector3(1, rayScale, 1);
        m_damageEffectParticle.startSize = m_startParticleSize * rayScale;
        m_coreHolder.StartRayObj.transform.localScale = Vector3.one * Mathf.Lerp(1, m_prop.LaserStartRayMaxScale, in_power);

        m_coreHolder.OreolGroupTransform.localScale = Vector3.one * Mathf.Lerp(1, m_prop.LaserRayOreolWideScale, in_power);
    }

    private void SetGlobalColorByPower(float in_power)
    {
        Color tmpColor = m_prop.MainColor;

        // Oreol alpha is read from its curve at power 0..1 and applied to both oreol faces.
        tmpColor.a = m_prop.OreolTranspPowerCurve.Evaluate(in_power);
        m_oreolFronFaceRayMaterial.color = tmpColor;
        m_oreolBackFaceRayMaterial.color = tmpColor;

        // The RGB curves are sampled over 0..2: power 0.5 reads each curve at 1. The multi core
        // centre shares m_coreCenterMaterial, so it is tinted too.
        in_power *= 2;

        tmpColor.r = m_prop.RedPowerCurve.Evaluate(in_power);
        tmpColor.g = m_prop.GreenPowerCurve.Evaluate(in_power);
        tmpColor.b = m_prop.BluePowerCurve.Evaluate(in_power);
        tmpColor.a = 1.0f;

        m_inearRayMaterial.SetColor(m_tintColorShaderPropID, tmpColor);
        m_coreCenterMaterial.color = tmpColor;
    }

    /// <summary>
    /// A level of 0 hides the core and lightning particle. With in_smooth, Update eases toward the
    /// level; otherwise the level is applied at once.
    /// </summary>
    public void SetChargeValue(float in_level, bool in_smooth)
    {
        //Hide if need
        if (in_level == 0.0f) {
            SetCoreActiveState(false);
        }
        else {
            SetCoreActiveState(true);
        }

        m_currentTargetChargeValue = in_level;

        if (in_smooth) {
            m_targetChargeValueReached = false;
        }
        else {
            SetChargeValue(m_currentTargetChargeValue);
        }
    }

    void SetCoreActiveState(bool in_active)
    {
        // This does nothing if either transform is unassigned. Deactivating CoreRoot also hides
        // the instantiated core beneath it.
        if (CoreRoot == null || LightingParticleTransform == null)
            return;

        CoreRoot.gameObject.SetActive(in_active);
        LightingParticleTransform.gameObject.SetActive(in_active);
    }

    private void SetChargeValue(float in_charge)
    {
        m_currentChargeValue = in_charge;

        // Example: with charge 0.25 and PetalMaxOffset 0.2, each petal sits at z 0.15. The rotator
        // spins at a quarter of its maximum turns per second.
        m_currentRotatorSpeed = m_prop.RotatorMaxSpeed * in_charge;
         
        float petalOffset = m_prop.PetalMaxOffset * (1.0f - in_charge);
        var newPosition = new Vector3(0, 0, petalOffset);

        for (int i = 0; i < PetalTransformArray.Length; i++) {
            PetalTransformArray[i].localPosition = newPosition;
        }
    }

    private void FindSetupElementMaterials()
    {
        m_outerRayMaterial = m_coreHolder.OuterRayObj.renderer.material;
        m_inearRayMaterial = m_coreHolder.InearRayObj.renderer.material;
        m_startRayMaterial = m_coreHolder.StartRayObj.renderer.material;
        m_coreCenterMaterial = m_coreHolder.CoreCenterObj.renderer.material;
        m_coreGlowMaterial = m_coreHolder.CoreGlowObj.renderer.material;
        m_oreolFronFaceRayMaterial = m_coreHolder.OreolFronFaceRayObj.renderer.material;
        m_oreolBackFaceRayMaterial = m_coreHolder.OreolBackFaceRayObj.renderer.material;
        m_oreolGlowMaterial = m_coreHolder.OreolGlowObj.renderer.material;
        m_coreMaterial = m_coreHolder.CoreObj.renderer.material;
        m_multiCoreMaterial = m_coreHolder.MultiCoreObj.renderer.material;
        // The multi core centre gets the same material instance as the single core centre, so
        // later colour changes reach both.
        m_coreHolder.MultiCoreCenterObj.renderer.material = m_coreCenterMaterial;

        // The draw order is set relative to the outer ray's queue R: core at R-2, oreol back face
        // at R-1, outer ray at R, inner ray at R+1, start ray at R+2 and oreol front face at R+3.
        int renderQueue = m_outerRayMaterial.renderQueue;

        m_coreMaterial.renderQueue = renderQueue - 2;
        m_oreolBackFaceRayMaterial.renderQueue = renderQueue - 1;

        renderQueue++;
        m_inearRayMaterial.renderQueue = renderQueue;

        renderQueue++;
        m_startRayMaterial.renderQueue = renderQueue;

        renderQueue++;
        m_oreolFronFaceRayMaterial.renderQueue = renderQueue;

        // The core keeps MainColor's own alpha. Every other material here gets MainColor with
        // alpha forced to 1.
        Color tmpColor = m_prop.MainColor;

        m_coreMaterial.color = tmpColor;

        tmpColor.a = 1.0f;

        m_outerRayMaterial.color = tmpColor;
        m_multiOuterRayMaterial.color = tmpColor;
        m_oreolGlowMaterial.SetColor(m_tintColorShaderPropID, tmpColor);
        m_coreGlowMaterial.SetColor(m_tintColorShaderPropID, tmpColor);
    }

    private void RotatePetalRotator(float in_dt)
    {
        // A speed of zero or less leaves the rotator where it stopped.
        if (m_currentRotatorSpeed <= 0) {
            return;
        }

        m_currentRotatorValue += m_currentRotatorSpeed * in_dt;

        if (m_currentRotatorValue > 1) {
            m_currentRotatorValue--;
        }

        RotatorTransform.localRotation = Quaternion.AngleAxis(360.0f * m_currentRotatorValue, Vector3.up);
    }

    private void RotateRayOreol(float in_dt)
    {
        if (m_currentOreolRotationSpeed <= 0) {
            return;
        }

        m_currentOreolRotationValue += in_dt * m_currentOreolRotationSpeed;

        if (m_currentOreolRotationValue > 1) {
            m_currentOreolRotationValue--;
        }

        // The oreol turns in the negative direction about its forward axis, one full turn per unit
        // of the value.
        m_coreHolder.OreolGroupTransform.localRotation = Quaternion.AngleAxis(-360.0f * m_currentOreolRotationValue, Vector3.forward);
    }

    public static void SetGlobalSoundVolume(float in_valume)
    {
        // Controllers are refreshed only when the multiplier changes. Entries that compare equal
        // to null, such as destroyed objects, are pruned on every call.
        if (in_valume != m_globalVolumeMul) {
            m_globalVolumeMul = in_valume;

            foreach (PrismaticRayViewController audioSrc in m_audioSourceSet) {
                if (audioSrc != null) {
                    audioSrc.UpdatePrismaticSoundVolume();
                }
            }
        }

        m_audioSourceSet.RemoveWhere(delegate (PrismaticRayViewController checkedOutOfRangeItem) 
        {
            return checkedOutOfRangeItem == null;
        });
    }

    public static void FadeinFadeoutPrismaticsSound(bool in_isfadeIn)
    {
        Debug.LogWarning("FadeOutAllPrismaticsSound");

        // Fade-in raises the target to 1 only on attacking controllers. Fade-out requests 0 from
        // all of them, but ForceSetTargetSoundValue applies it only to attacking ones. Update does
        // the actual fading.
        foreach (PrismaticRayViewController audioSrcCtrl in m_audioSourceSet) {
            if (audioSrcCtrl != null) {
                if (audioSrcCtrl.m_isAttackNow && in_isfadeIn) {
                    audioSrcCtrl.ForceSetTargetSoundValue(1);
                }

                if (!in_isfadeIn) {
                    audioSrcCtrl.ForceSetTargetSoundValue(0);
                }
            }
        }

        m_audioSourceSet.RemoveWhere(delegate (PrismaticRayViewController checkedOutOfRangeItem) {
            return checkedOutOfRangeItem == null;
        });
    }

    void SetActiveToCustomCoreParticle(bool in_active)
    {
        if (m_customCoreEffectParticle != null) {
            // Turning emission off stops new particles. Ones already emitted play out.
            m_customCoreEffectParticle.enableEmission = in_active;
        }
    }
}

/// <summary>
/// One pooled ray under the core. It stays inactive until SetTarget gives it a transform, and it
/// stretches and turns toward that transform's position.
/// </summary>
public class PrismaticSimpleRay {
    public const string LASER_GROUP_NAME = "laser_ray_group";
    /// <summary>
    /// The y scale of each multi ray before it is divided by the core scale.
    /// </summary>
    public const float LASER_WIDE = 1.3f;

    GameObject m_rayObj;
    Transform m_selfTransform;
    Transform m_rayTransform;

    Transform m_targetDamagePointTransform;

    public PrismaticSimpleRay() {
    }

    public void InitRay(GameObject in_simpleRayPrefab, Transform in_parentCoreTransform, Vector3 in_localPosition, Material in_material)
    {
        GameObject newRay = GameObject.Instantiate(in_simpleRayPrefab) as GameObject;

        m_selfTransform = newRay.transform;
        m_selfTransform.parent = in_parentCoreTransform;
        m_selfTransform.localRotation = Quaternion.identity;
        m_selfTransform.localScale = Vector3.one;
        m_selfTransform.localPosition = in_localPosition;

        // The ray starts hidden. SetTarget shows it.
        newRay.SetActive(false);

        m_rayObj = newRay;
        m_rayTransform = m_selfTransform.FindChild(LASER_GROUP_NAME);
        m_rayTransform.gameObject.renderer.material = in_material;
    }

    public void SetTarget(Transform in_transform)
    {
        m_targetDamagePointTransform = in_transform;

        // A null target is stored, but the object's active state is left as it was.
        if (in_transform == null) {
            return;
        }

        m_rayObj.SetActive(true);
    }

    public void Clear()
    {
        m_rayObj.SetActive(false);
        m_targetDamagePointTransform = null;
    }

    /// <summary>
    /// This reads the target's position, so it is called only for rays in the controller's pair
    /// dictionary. Scale goes on the laser child, while rotation goes on the ray's root.
    /// </summary>
    public void UpdateTransform(float in_coreScale, Transform in_cameraTransform)
    {
        Vector3 newlaserRayScale = Vector3.one;

        Vector3 targetPos = m_targetDamagePointTransform.position;
        Vector3 corePos = m_selfTransform.position;

        newlaserRayScale.z = Vector3.Distance(targetPos, m_selfTransform.position);
        newlaserRayScale.y = LASER_WIDE;

        m_rayTransform.localScale = newlaserRayScale / in_coreScale;

        Vector3 toTargetVector = corePos - targetPos;
        Quaternion rot = Quaternion.LookRotation(-toTargetVector);

        TransformHelper.RotateLaserGroupBillboardWithLocalRotation(m_selfTransform, in_cameraTransform, rot);
    }
}
