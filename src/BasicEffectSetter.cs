/*
 * On its first enable, requests a pooled effect by EffectCode at this transform's pose and parents
 * it here. It optionally copies this layer to the effect's children, hands the anchors to the
 * effect's getter, and adds an unscaled-time controller when asked. OnReturnToPool gives the
 * effect back and clears the flag, so the next enable requests a fresh one.
 */
using UnityEngine;


[ExecuteInEditMode]
public class BasicEffectSetter : MonoBehaviour
{
    public string EffectCode;
    public Transform[] EffectTransform;
    public Transform ParticleRoot;
    public EffectsControllerBase EffectController;
    private GameObject _effect;
    public bool UnscaledDeltaTime;
    public bool ParentLayer;
    
    private bool _inited;

    void OnEnable()
    {
        // Re-enabling without OnReturnToPool keeps the current effect instead of requesting
        // another.
        if (!_inited)
        {

            _effect = ObjectsPool.instance.request_basic_effect_instance(EffectCode, transform.position, transform.rotation);
            if (_effect != null)
            {
                _effect.transform.parent = transform;
                if (ParentLayer)
                {
                    foreach (var child in _effect.transform.Childrens())
                    {
                        child.gameObject.layer = transform.gameObject.layer;
                    }
                }
                if (EffectTransform.Length > 0)
                {
                    var getter = _effect.GetComponent<BasicEffectGetterBase>();
                    if (getter != null)
                    {
                        getter.SetTransformInstance(ParticleRoot, EffectTransform);
                    }
                }
                if (UnscaledDeltaTime)
                {
                    _effect.AddComponent<UnscaledTimeParticleController>();
                }
            }

            // Notified even when the pool returned no effect.
            if (EffectController != null)
            {
                EffectController.OnChildEffectInitImpl();
            }
            _inited = true;
        }
    }

    public void OnReturnToPool()
    {
        if (_effect != null)
        {
            ObjectsPool.instance.disable_basic_effect(_effect, EffectCode);
        }
        ResetInited();
    }

    private void ResetInited()
    {
        _inited = false;
    }
}
