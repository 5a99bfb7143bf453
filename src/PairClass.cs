/// <summary>
/// Object-typed pair that passes both values to the GenericPairClass constructor.
/// </summary>
public class PairClass : GenericPairClass<object, object>
{
	public PairClass(object left, object right) : base(left, right)
	{
	}
}
