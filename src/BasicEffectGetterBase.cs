/*
 * Base for effect components that follow a set of anchor transforms. SetTransformInstance stores,
 * for each anchor, the chain of its ancestors below the particle root, then marks the component
 * ready and calls InitImpl. Once ready, Update calls UpdateImpl every frame, and StopUpdateImpl
 * runs once right after the first of those calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class BasicEffectGetterBase : MonoBehaviour
{
    protected Transform m_thisTransform;
    protected InstanceTransformHelperStruct[] m_helpers;

    private bool m_isInited;
    private bool m_AABB_IsUpdate;

    public void SetTransformInstance(Transform in_particleRoot, Transform[] in_transform)
    {
        // With an empty array no helpers or local transform are stored, yet InitImpl still runs.
        if (in_transform.Length > 0)
        {
            m_thisTransform = transform;
            m_helpers = new InstanceTransformHelperStruct[in_transform.Length];
            for (int i = 0; i < in_transform.Length; ++i)
            {
                var currentTransform = in_transform[i];
                Transform parentTransform;
                var localTransformHierarchy = new List<Transform>(4);
                // Walks up from the anchor, collecting ancestors until the scene root or the
                // particle root; neither the anchor nor the particle root is added. Example:
                // particle root, A, B, anchor gives [B, A], reversed to [A, B].
                while (true)
                {
                    parentTransform = currentTransform.parent;
                    if (parentTransform == null)
                    {
                        break;
                    }

                    if (parentTransform == in_particleRoot)
                    {
                        break;
                    }

                    currentTransform = parentTransform;
                    localTransformHierarchy.Add(currentTransform);
                }

                m_helpers[i].instancePlaceTransform = in_transform[i];
                localTransformHierarchy.Reverse();
                m_helpers[i].transformHierarchy = localTransformHierarchy.ToArray();
            }
        }
        m_isInited = true;
        InitImpl();
    }

    protected virtual void InitImpl()
    {}

    void Start()
    {
    }

    void Update()
    {
        if (m_isInited)
        {
            UpdateImpl();
            if (!m_AABB_IsUpdate)
            {
                m_AABB_IsUpdate = true;
                StopUpdateImpl();
                
            }
        }
    }

    protected virtual void UpdateImpl()
    {
    }

    protected virtual void StopUpdateImpl()
    {
    }

    protected Vector3 GetLocalPos(Transform in_transform)
    {
        return m_thisTransform.InverseTransformPoint(in_transform.position);
    }

    /// <summary>
    /// Multiplies local rotations from the top of the stored chain down to the transform itself,
    /// giving its rotation relative to the particle root, returned as an angle in degrees and an
    /// axis.
    /// </summary>
    protected void GetRotateAxis(ref Transform in_transform, ref Transform[] transformHierarchy, out float out_angle, out Vector3 out_axis)
    {
        Quaternion quat = Quaternion.identity;
        
        for (int i = 0; i < transformHierarchy.Length; i++)
        {
            quat *= transformHierarchy[i].localRotation;
        }

        quat *= in_transform.localRotation;

        quat.ToAngleAxis(out out_angle, out out_axis);
    }

    protected struct InstanceTransformHelperStruct
    {
        public Transform instancePlaceTransform;
        public Transform[] transformHierarchy;
    }
}
