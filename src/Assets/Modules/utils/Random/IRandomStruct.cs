/// <summary>
/// An option picked at random in proportion to its Probability (a weight; the weights need not
/// add up to 1).
/// </summary>
public interface IRandomStruct
{
    float Probability { get; }
}
