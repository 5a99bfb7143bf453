/*
 * Picks the blob's layout once in Awake from the device resolution, and plays a landscape
 * background tween when the blob finishes displaying. In landscape it swaps the portrait object
 * for the landscape one. It then copies local position, rotation and scale from same-named
 * children of the landscape object onto each common element.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Modules.utils.DeviceStatus;

public class blobChangeRotation : MonoBehaviour
{

    [SerializeField]
    private UITweener _landscapeTweenBg;
    [Header("Rotation fields")]
    [SerializeField]
    GameObject _portrait;
    [SerializeField]
    GameObject _landscape;
    [SerializeField]
    List<Transform> CommonElementsList;
    DeviceStatus _deviceStatus;

    Vector2 resoltion;
    Blob _blob;
    void Awake()
    {
        _deviceStatus = DeviceStatus.Instance;
        resoltion = _deviceStatus.Resolution;
        _blob = GetComponent<Blob>();
        _blob.FinishDisplayEvent += OnFinishDisplay;
        // Wider than tall means landscape: 1920x1080 gives 1.78, while a square screen gives 1 and
        // keeps the portrait layout.
        if ( resoltion.x / resoltion.y > 1f ) {
            _portrait.SetActive( false );
            _landscape.SetActive( true );
            foreach ( Transform item in CommonElementsList ) {
                // Elements with no same-named child under the landscape object keep their current
                // transform.
                Transform changer = _landscape.transform.Find( item.name );
                if ( changer == null )
                    continue;
                item.localPosition = changer.localPosition;
                item.localRotation = changer.localRotation;
                item.localScale = changer.localScale;
            }
        }
    }


    void OnFinishDisplay(Blob blob) {
        if (_landscapeTweenBg != null) {
            _landscapeTweenBg.PlayForward();
        }
    }
}
