/// <summary>
/// Abstract storage driver subclass that adds no members to its base.
/// </summary>
public abstract class NetModelProviderStorageDriver : AbstractModelProviderStorageDriver {

}
