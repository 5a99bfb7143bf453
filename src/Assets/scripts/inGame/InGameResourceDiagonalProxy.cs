/*
 * Picks one of two configured resource factories by the device's aspect ratio and passes the
 * creation request to it, using the non-mobile factory when no DeviceStatus instance exists.
 */
using Assets.Modules.utils.DeviceStatus;
using UnityEngine;

namespace Assets.scripts.inGame {

	public class InGameResourceDiagonalProxy : InGameResourceFactory {

		[SerializeField]
		InGameResourceFactory notMobileFactory;
		[SerializeField]
		InGameResourceFactory mobileFactory;
		
		public override InGameResource createInGameResource(InGameResourceModel inGameResourceModel) {
			
			DeviceStatus deviceStatus = DeviceStatus.Instance;
			if (deviceStatus == null) 
				return notMobileFactory.createInGameResource(inGameResourceModel);
			// Only the 16:9 support value goes to notMobileFactory; any other aspect-ratio value
			// goes to mobileFactory.
			return deviceStatus.AspectRatio == DeviceStatus.AspectRatioSupport.Aspect16by9 ? notMobileFactory.createInGameResource(inGameResourceModel) : mobileFactory.createInGameResource(inGameResourceModel);
		}
	}
}
