/// <summary>
/// Object-typed triple passing all three items to the GenericTripleStruct constructor.
/// </summary>
public class TripleStruct : GenericTripleStruct<object, object, object>
{
    public TripleStruct(object item1, object item2, object item3)
		: base(item1, item2, item3)
    {
    }
}
