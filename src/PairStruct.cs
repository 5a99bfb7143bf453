/// <summary>
/// Object-typed GenericPairStruct; the base stores the values as left and right.
/// </summary>
public class PairStruct : GenericPairStruct<object, object>
{
    public PairStruct(object left, object right) : base(left, right)
    {
    }
}
