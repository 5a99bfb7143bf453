/*
 * Pooled explosion effect. Explode moves the effect under the scene's explosion storage,
 * optionally randomizes its Z rotation and uniform scale, and starts the legacy Animation and/or
 * the "expl" Animator trigger. It then returns itself to the pool after duration seconds.
 * destroySelf restores the scale and rotation captured in Awake and the white sprite colour, then
 * calls onReadyToRelease. When duration is not positive, destroySelf has to be called from
 * outside, for example by an animation event.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.modules.utils.pool;
using Assets.Modules.utils.singletone;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class BlockExplosionView : PoolableMonoBehaviour
{
    public Animation anim;
    public Animator animator;

    /// <summary>
    /// A positive value schedules destroySelf through CoroutineRunner; zero or a negative value
    /// schedules nothing.
    /// </summary>
    [SerializeField]
    [Header("Destroy self trigger")]
    [Tooltip("если <= 0 - ожидается AnimEvent на удаление")]
    public float duration = 0;

    [SerializeField]
    [Header("Random scale")]
    public bool randomizeScale = true;
    [SerializeField]
    public float minScale;
    [SerializeField]
    public float maxScale;

    [Header("Random rotate")]
    [SerializeField]
    public bool randomizeRotate = true;
    [SerializeField]
    public float minRoatate;
    [SerializeField]
    public float maxRotate;

    [Header("Color")] public List<SpriteRenderer> coloredSpriteRenderers; 
    
    private Vector3 startScale;
    private Quaternion startRotation;
    /// <summary>
    /// The colour restored on release, so a tint set with SetExplosionColor does not carry over to
    /// the next use from the pool.
    /// </summary>
    private Color startExplosionColor = Color.white;

    private Transform transformCache;
    private Transform explosionStorage;
    
    public void Explode()
    {
        // If no ExplosionsStorageParent was registered at Awake, explosionStorage is null and the
        // effect is moved to the scene root.
        transform.parent = explosionStorage;
        
        if (randomizeRotate)
        {
            SetRandomRoate();
        }

        if (randomizeScale)
        {
            SetRandomScale();
        }

        if (anim != null)
        {
            anim.Play();
        }

        if(animator != null){
            animator.SetTrigger("expl");
        }

        if (duration > 0)
        {
            CoroutineRunner.Instance.DelayedCall(destroySelf, duration);
        }
    }

    public void SetExplosionColor(Color color)
    {
        foreach (var coloredSpriteRenderer in coloredSpriteRenderers)
        {
            coloredSpriteRenderer.color = color;
        }
    }

    /// <summary>
    /// Multiplies the current local scale axis by axis, so repeated calls compound: (0.5,0.5,1)
    /// scaled by (2,2,1) gives (1,1,1). If randomizeScale is on, a later Explode overwrites this
    /// scale.
    /// </summary>
    public void SetScale(Vector3 scale)
    {
        var startLocalScale = transform.localScale;
        transform.localScale = new Vector3(startLocalScale.x * scale.x, startLocalScale.y * scale.y, startLocalScale.z * scale.z);
    }

    public void destroySelf()
    {
        ResetTransform();
        SetExplosionColor(startExplosionColor);
        onReadyToRelease();
    }

    protected override void Awake()
    {
        base.Awake();
        transformCache = transform;
        startScale = transformCache.localScale;
        startRotation = transformCache.rotation;

        var explosionStorageController = SceneComponentProvider.GetComponent(typeof(ExplosionsStorageParent)) as ExplosionsStorageParent;
        if (explosionStorageController != null)
        {
            explosionStorage = explosionStorageController.transform;
        }
    }

    private void SetRandomScale()
    {
        // Random.value lies in [0,1], so the result lies between minScale and maxScale. For
        // example, min 0.8, max 1.2 and value 0.5 give 1.0, applied equally to all three axes.
        var randomScale = (Random.value * (maxScale - minScale)) + minScale;
        transformCache.localScale = new Vector3(randomScale, randomScale, randomScale);
    }

    private void SetRandomRoate()
    {
        var randomRotate = (Random.value * (maxRotate - minRoatate)) + minRoatate;
        // Rotation is only around Z, replacing any previous local rotation.
        transformCache.localRotation = Quaternion.Euler(0, 0, randomRotate);
    }

    private void ResetTransform()
    {
        // The this == null check relies on Unity's overloaded equality, so a destroyed object
        // skips the reset.
        if (this == null || transformCache == null)
        {
            return;
        }

        transformCache.localScale = startScale;
        transformCache.localRotation = startRotation;
    }
}
