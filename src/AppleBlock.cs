/// <summary>
/// A block that keeps AutoCollectingBlock's one-life setup and adds nothing else.
/// </summary>
public class AppleBlock : AutoCollectingBlock
{
}
