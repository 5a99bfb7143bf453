
/// <summary>
/// Restore boost whose resource is the first time resource among the cycle controller's current
/// resources, or null if there is none.
/// </summary>
public class BoostTimeFreez : IngameRestoreBoost
{
    protected override InGameResource inGameResource
    {
        get
        {
            foreach (InGameResource resource in inGameCycleController.CurrentInGameResources)
            {
                if (resource is InGameResourceTime)
                    return (InGameResourceTime)resource;
            }

            return null;
        }
    }
}
