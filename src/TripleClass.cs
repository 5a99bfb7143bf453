/// <summary>
/// Object-typed triple passing all three items to the GenericTripleClass constructor.
/// </summary>
public class TripleClass : GenericTripleClass<object, object, object>
{
    public TripleClass(object item1, object item2, object item3)
        : base(item1, item2, item3)
    {
    }
}
