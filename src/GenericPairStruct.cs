// Структура, объединяющая 2 объекта
public class GenericPairStruct<T1, T2>
{
    public T1 left;

    public T2 right;

    /// <summary>
    /// Stores both arguments as given, without checks; either may be null.
    /// </summary>
    public GenericPairStruct(T1 left, T2 right)
    {
        this.left = left;
        this.right = right;
    }
}
