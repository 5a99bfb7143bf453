/*
 * Updatable item that also exposes a read-only integer Order value.
 */
namespace Spine
{
	public interface IConstraint : IUpdatable
	{
		int Order { get; }
	}
}
