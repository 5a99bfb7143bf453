/*
 * Defines a resource's settings, read into the ModelField properties: default maximum, restore
 * period, restore step and incremental maximum. It also links the resource to its per-player
 * ResourceUserData and to an ordered list of bonus resources.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models
{
    [GEModelAttribute("resource")]
	public class ResourceModel : GEModel
	{
		public ResourceModel(int id, string name) : base(id, name) { }

		[ModelField("max")]
		public int DefaultMaxValue { get; set; }

		[ModelField("increment_seconds")]
		public int DefaultRestorePeriod { get; set; }

		[ModelField("increment")]
		public int DefaultRestoreDeltaValue { get; set; }

		[ModelField("incremental_max")]
		public int DefaultIncrementalMaxValue { get; set; }

		public ResourceUserData ResourceUserData { get { return (ResourceUserData)this.UserData; } }

		public ReadOnlyCollection<ResourceModel> BonusResourcesModels { get; private set; }

		/// <summary>
		/// False when no user data is attached. Otherwise true while the resource is infinite or
		/// its count is above zero.
		/// </summary>
		public virtual bool IsAvailable()
		{
			return (ResourceUserData != null && (ResourceUserData.IsInfinited || ResourceUserData.Value > 0));
		}

		public void SetBonusResourcesModels(ResourceModel[] bonusResourcesModels)
		{
			// Array.AsReadOnly wraps the array rather than copying it. The property stays null
			// until this is called.
			this.BonusResourcesModels = System.Array.AsReadOnly(bonusResourcesModels);
		}
	}
}
