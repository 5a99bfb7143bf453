/// <summary>
/// Three values kept together and fixed once made.
/// </summary>
public class GenericTripleStruct<T1, T2, T3>
{
    public GenericTripleStruct(T1 item1, T2 item2, T3 item3)
    {
        Item1 = item1;
        Item2 = item2;
        Item3 = item3;
    }

    public T1 Item1 { get; private set; }
    public T2 Item2 { get; private set; }
    public T3 Item3 { get; private set; }
}
