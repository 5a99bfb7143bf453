/// <summary>
/// Weighted random choice.
/// </summary>
public static class RNGesus
{
    /// <summary>
    /// The index of an option picked with chance Probability / sum of all Probabilities. Options
    /// with a weight of 0 or less are never picked unless all are, then each is equally likely;
    /// an empty array gives -1.
    /// </summary>
    public static int GetRandomIndex<T>(T[] options) where T : IRandomStruct
    {
        if (options == null || options.Length == 0)
        {
            return -1;
        }

        float sum = 0;
        for (int i = 0; i < options.Length; i++)
        {
            if (options[i].Probability > 0)
            {
                sum += options[i].Probability;
            }
        }
        if (sum <= 0)
        {
            return UnityEngine.Random.Range(0, options.Length);
        }

        float roll = UnityEngine.Random.value * sum;
        int last = 0;
        for (int i = 0; i < options.Length; i++)
        {
            float weight = options[i].Probability;
            if (weight <= 0)
            {
                continue;
            }
            last = i;
            if (roll < weight)
            {
                return i;
            }
            roll -= weight;
        }
        return last;
    }
}
