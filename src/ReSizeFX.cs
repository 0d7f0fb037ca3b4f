using UnityEngine;

public class ReSizeFX : MonoBehaviour
{
    private ParticleSystem[] FXtoReSize;
    private float[] baseEmissionRates;
    public int xGridSize = 2;
    public int zGridSize = 2;
    public float yHeight = 1f;
    private bool hasBeenRescaled;
    private int frameCounter;

    /// <summary>
    /// Only children that exist at Start are resized later.
    /// </summary>
    void Start()
    {
        FXtoReSize = gameObject.GetComponentsInChildren<ParticleSystem>();
        baseEmissionRates = new float[FXtoReSize.Length];
        for(int i = 0; i < FXtoReSize.Length; i++)
        {
            baseEmissionRates[i] = Unity52to53.ParticleSystem.GetEmissionRate(FXtoReSize[i]);
        }
    }

    void Update()
    {
        if(!hasBeenRescaled)
        {
            // frameCounter starts at 0, so the first rescale happens on the first frame. A later
            // SetSize or SetHeight waits until the counter reaches the next multiple of 14, which
            // is up to 14 frames.
            if(frameCounter % 14 == 0)
            {
                gameObject.transform.localScale = new Vector3(xGridSize / 2f, yHeight, zGridSize / 2f);

                int fxIndex = 0;
                foreach(ParticleSystem fx in FXtoReSize)
                {
                    float rateLeft = baseEmissionRates[fxIndex++];
                    // Emission is scaled by the footprint area relative to 2x2. For a 4x4 grid the
                    // scale is 2 on x and z, and the rate is multiplied by 2*2 = 4.
                    Unity52to53.ParticleSystem.SetEmissionRate(fx, rateLeft * ((xGridSize / 2f) * (zGridSize / 2f)));
                }

                hasBeenRescaled = true;
            }

            frameCounter += 1;   
        }
    }
    //This is called when the sim runs and resizes the grid based on the grid Size. The scale is the number of tiles/2.
    //For a 2x2 grid the object scale is 1 on the x and z and the emission rate is multiplied by 1x1 = 1.
    //For a 3x2 grid the object scale is 1.5 on the x axis, so the particles are further apart, and the emission rate is multiplied by 1.5.
    public void SetSize(int xSize, int zSize)
    {
        xGridSize = xSize;
        zGridSize = zSize;
        hasBeenRescaled = false;
    }

    /// <summary>
    /// Only marks the object for rescaling; the change is applied on a later Update.
    /// </summary>
    public void SetHeight(float height)
    {
        yHeight = height;
        hasBeenRescaled = false;
    }
}
