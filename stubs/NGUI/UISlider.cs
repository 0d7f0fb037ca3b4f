// Stand-in for NGUI's UISlider (NGUI UI library stand-in): a progress bar with a thumb; the game only sets and reads
// its value.
public class UISlider : UIProgressBar
{
}
