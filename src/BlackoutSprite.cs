/// <summary>
/// The round hole of the scene-change blackout, sized by its width and height in pixels.
/// </summary>
public class BlackoutSprite : UISprite
{
}
