/// <summary>
/// A mutable pair of ints (column x, row y) that compares by value.
/// </summary>
public class IntVector2
{
    public int x;
    public int y;

    public IntVector2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// Copies the two ints, so later changes to the copy leave other unchanged.
    /// </summary>
    public IntVector2(IntVector2 other)
        : this(other.x, other.y)
    {
    }

    /// <summary>
    /// Returns a new vector and leaves a and b unchanged.
    /// </summary>
    public static IntVector2 operator +(IntVector2 a, IntVector2 b)
    {
        return new IntVector2(a.x + b.x, a.y + b.y);
    }

    public static IntVector2 operator -(IntVector2 a, IntVector2 b)
    {
        return new IntVector2(a.x - b.x, a.y - b.y);
    }

    public override bool Equals(object obj)
    {
        IntVector2 other = obj as IntVector2;
        return other != null && other.x == x && other.y == y;
    }

    public override int GetHashCode()
    {
        // Multiplies before the XOR, so (1, 2) gives 397 ^ 2 = 399; keep x and y unchanged while
        // the instance is a dictionary key.
        return x * 397 ^ y;
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}
