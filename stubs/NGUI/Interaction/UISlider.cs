// Stand-in for NGUI: UISlider, a progress bar the player sets.
public class UISlider : UIProgressBar
{
}
