/// <summary>
/// Three values kept together.
/// </summary>
public class GenericTripleClass<T1, T2, T3>
{
    public GenericTripleClass(T1 item1, T2 item2, T3 item3)
    {
        Item1 = item1;
        Item2 = item2;
        Item3 = item3;
    }

    /// <summary>
    /// Each item has a public setter, unlike GenericTripleStruct, so it can be changed after
    /// construction.
    /// </summary>
    public T1 Item1 { get; set; }
    public T2 Item2 { get; set; }
    public T3 Item3 { get; set; }
}
