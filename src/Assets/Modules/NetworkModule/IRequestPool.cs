namespace Assets.modules.NetworkModule
{
	/// <summary>
	/// A holder of requests in flight.
	/// </summary>
	public interface IRequestPool
	{
	}
}
