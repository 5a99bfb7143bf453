/*
 * Shows the mobile set of objects and hides the other set on screens wider than 4:3, and does the
 * reverse otherwise. It subscribes to DeviceStatus resolution and orientation changes and runs
 * both handlers once in Awake. The choice is therefore made at start and made again on each
 * resolution change. Without a DeviceStatus instance, nothing happens.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.DeviceStatus;

public class ScreenDiagonalViewController : MonoBehaviour
{
   [SerializeField]
   private List<GameObject> notMobileObjects;
   [SerializeField]
   private List<GameObject> mobileObjects;
   [SerializeField]
   private Transform ordinaryLevelMobile;

   /// <summary>
   /// Kept so that OnDestroy can remove the resolution handler.
   /// </summary>
   private DeviceStatus deviceStatus;

   void Awake()
   {
       deviceStatus = DeviceStatus.Instance;

       if (deviceStatus == null)
       {
           return;
       }

       deviceStatus.OnResolutionChange += ResolutionChanged;
       deviceStatus.OnOrientationChange += OrientationChange;

       ResolutionChanged(deviceStatus.Resolution);
       OrientationChange(deviceStatus.Orientation);
   }

   private void OnDestroy()
   {
       if (deviceStatus != null)
       {
           deviceStatus.OnResolutionChange -= ResolutionChanged;
       }
   }



   private void OrientationChange(DeviceOrientation orientation)
   {
       IOSDevicesFix(orientation);
   }

   private void ResolutionChanged(Vector2 res)
   {
       Resize();
   }

   private void IOSDevicesFix(DeviceOrientation orientation)
   {
   }

   private void Resize()
   {
       // In each branch, the shown set is activated before the other set is deactivated.
       if (deviceStatus.AspectRationHigherThan(DeviceStatus.AspectRatioSupport.Aspect4by3))
       {


           mobileObjects.ForEach(go =>
           {
               go.SetActive(true);
           });


           notMobileObjects.ForEach(go =>
           {
               go.SetActive(false);
           });
       }
       else
       {
           notMobileObjects.ForEach(go =>
           {
               go.SetActive(true);
           });

           mobileObjects.ForEach(go =>
           {
               go.SetActive(false);
           });
       }
   }
}
