/*
 * Holds the settings for one shuffle figure, set only through the constructors and read-only from
 * outside: a priority, a block generation rule, a block setter and an explosion view factory.
 * SizableShuffleFigureModel adds a Width and Height.
 */
using UnityEngine;

public class BaseShuffleFigureModel
{
    public int priority { get; private set; }

    public AbstractBlockGenerationRule blockGenerationRule { get; private set; }

    public AbstractBlockSetter blockSetter { get; private set; }

    public BlockExplosionViewFactoyController explFactory { get; private set; }

    public BaseShuffleFigureModel(int priority, AbstractBlockGenerationRule blockGenerationRule,
        AbstractBlockSetter blockSetter, BlockExplosionViewFactoyController explFactory)
    {
        this.priority = priority;
        this.blockGenerationRule = blockGenerationRule;
        this.blockSetter = blockSetter;
        this.explFactory = explFactory;
    }
}

public class SizableShuffleFigureModel : BaseShuffleFigureModel
{
    public int Width { get; private set; }

    public int Height { get; private set; }

    /// <summary>
    /// The rule, setter and factory default to null, so a sized figure can be built from dimensions
    /// and priority alone.
    /// </summary>
    public SizableShuffleFigureModel(int width, int height, int priority, AbstractBlockGenerationRule blockGenerationRule = null,
        AbstractBlockSetter blockSetter = null, BlockExplosionViewFactoyController explFactory = null)
        : base(priority, blockGenerationRule, blockSetter, explFactory)
    {
        Width = width;
        Height = height;
    }
}
