/*
 * Plays a timed destruction effect. Each frame a clock is divided by the prop holder's animation
 * length, and the result samples its curves. These drive the ash value and, for non-units, the
 * grange value on the main object's material, plus the alpha of the shadow plate's tint. A
 * separate shadow object is hidden once the normalized time reaches ShadowTurnOffTime. Curves,
 * timing and shader IDs all come from the DestroyPropHolder object, which is initialized here
 * before use, and each enable restarts the clock.
 */
using UnityEngine;

/// <summary>
/// When a unit is destroyed by another unit,
/// this script controls how the destroyed
/// unit will look to visualize its destruction
/// process.
/// 
/// This script will also be used for buildings,
/// like defence buildings.
/// </summary>
public class DestroyAnimationScript : MonoBehaviour
{
    public GameObject DestroyPropHolder;

    public GameObject m_destroyMainObj;
    public GameObject m_destroyShadowObj;
    public GameObject m_shadowPlateObj;
    public bool IsUnit;
    
    private DestroyAnimationScriptPropHolder m_propHolder;
    private bool m_shadowPlateObjExist;
    private bool m_destroyMainObjExist;
    private bool m_destroyShadowObjExist;
    private float m_currentAnimationTime;

    private Material m_destroyMainMat;
    private Material m_shadowMat;

    private Color m_startOpacityValue;
    private bool m_shadowObjectIsTurnOff;
    
    // Flag to update during the pause time of the game.
    public bool UnscaledDeltaTime = false;
    private bool m_isInited;
    
    void Start()
    {
        TryInit();
    }
    
    private void TryInit()
    {
        if(m_isInited)
        {
            return;
        }
        m_isInited = true;
        
        // The holder is initialized here so its shader IDs and fallback curves are ready before
        // the first Update reads them.
        m_propHolder = DestroyPropHolder.GetComponent<DestroyAnimationScriptPropHolder>();
        m_propHolder.TryInit();
        if (m_destroyMainObj)
        {
            m_destroyMainObjExist = true;

            if(m_destroyMainObj.GetComponent<MeshRenderer>() != null)
            {
                // Reading .material gives this renderer its own material instance, so the shader
                // values set in Update do not change other objects sharing the asset.
                m_destroyMainMat = m_destroyMainObj.GetComponent<MeshRenderer>().material;

            }
            else
            {
                m_destroyMainMat = m_destroyMainObj.GetComponent<SkinnedMeshRenderer>().material;
            }
            
            m_destroyMainMat.GetFloat(m_propHolder.GrangeShaderPropID);
            m_destroyMainMat.GetFloat(m_propHolder.AshShaderPropID);
        }
        
        if(m_shadowPlateObj)
        {
            m_shadowPlateObjExist = true;
            
            m_shadowMat = m_shadowPlateObj.GetComponent<MeshRenderer>().material;
            // The original tint color is kept so Update only replaces its alpha.
            m_startOpacityValue = m_shadowMat.GetColor(m_propHolder.OpacityShaderPropID);
        }

        m_destroyShadowObjExist = m_destroyShadowObj != null;
    }
    
    void OnEnable ()
    {
        // OnEnable runs before Start on the first activation, so the shadow flag is still false
        // then and this block is skipped; on later re-enables it reactivates the shadow object.
        m_currentAnimationTime = 0.0f;
        if(m_destroyShadowObjExist)
        {
            m_shadowObjectIsTurnOff = false;
            m_destroyShadowObj.SetActive (true);
        }
    }


    // Update is called once per frame
    void Update ()
    { 
        // With a length of 6 and 3 seconds elapsed this is 0.5; the clock advances only after the
        // values are applied, so the first frame after enabling samples time 0.
        float normAnimTime = m_currentAnimationTime / m_propHolder.m_animationTimeLenght;

        if(m_destroyMainObjExist)
        {
            if(!IsUnit)
            {
                float grangeValue = m_propHolder.m_grangeValueCurve.Evaluate(normAnimTime);
                m_destroyMainMat.SetFloat(m_propHolder.GrangeShaderPropID, grangeValue);
            }

            float ashValue = m_propHolder.m_ashValueCurve.Evaluate(normAnimTime);
            m_destroyMainMat.SetFloat(m_propHolder.AshShaderPropID, ashValue);
        }
       
        if(m_shadowPlateObjExist)
        {
            float opacityValue = m_propHolder.m_opacityValueCurve.Evaluate(normAnimTime);

            Color newOpacitiColor = m_startOpacityValue;
            newOpacitiColor.a = opacityValue;
            m_shadowMat.SetColor(m_propHolder.OpacityShaderPropID, newOpacitiColor);
        }

        if (m_destroyShadowObjExist && (m_shadowObjectIsTurnOff == false) && normAnimTime >= m_propHolder.ShadowTurnOffTime)
        {
            m_destroyShadowObj.SetActive(false);
            m_shadowObjectIsTurnOff = true;
        }

        if (UnscaledDeltaTime)
        {
            m_currentAnimationTime += Time.unscaledDeltaTime;
        }
        else
        {
            m_currentAnimationTime += Time.deltaTime;
        }
    }
}
