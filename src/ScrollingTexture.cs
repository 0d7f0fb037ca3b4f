/*
 * Scrolls a texture offset on this renderer each frame. The accumulated offset wraps back to zero
 * past a threshold and can be passed through a sine; the offset is reset when the object is
 * destroyed.
 */
using UnityEngine;

public class ScrollingTexture : MonoBehaviour {

    public bool affectAll = false;
    public Vector2 UVAnimationRate = new Vector2(1f, 0f);
    public Vector2 UVAnimationThreshold = new Vector2(0f, 0f);
    public Vector2 SinusoidalAmplitude = Vector2.zero;
    public Vector2 UVOffset = Vector2.zero;

    /// <summary>
    /// The name of the texture to offset, should correspond
    /// to an existing texture name in the shader.
    /// </summary>
    public string TextureName = "_MainTex";


    private Vector2 _uvOffset = Vector2.zero;
    
    void Start()
    {
        // A zero threshold defaults to one unit in the direction of the rate, so a rate of -0.5
        // gives -1.
        if(UVAnimationThreshold.x == 0f)            UVAnimationThreshold.x = (UVAnimationRate.x >= 0f) ? 1f : -1f;
        if(UVAnimationThreshold.y == 0f)            UVAnimationThreshold.y = (UVAnimationRate.y >= 0f) ? 1f : -1f;
        
        // check for crazy inputs
        if(UVAnimationRate.x * UVAnimationThreshold.x < 0f) UVAnimationThreshold.x *= -1; 
        // A threshold pointing against the rate would never be crossed, so its sign is flipped;
        // for example, rate 0.5 with threshold -2 becomes 2.
        if(UVAnimationRate.y * UVAnimationThreshold.y < 0f) UVAnimationThreshold.y *= -1; 
    }
    
    void Update()
    {
        // only update in play mode
        if (!Application.isPlaying)
        {
            return;
        }
        
        _uvOffset.x += UVAnimationRate.x * Time.deltaTime;
        _uvOffset.y += UVAnimationRate.y * Time.deltaTime;    

        if(UVAnimationThreshold.x > 0f)
        {
            // With rate 1 and threshold 1, the offset climbs for about a second, passes 1 and
            // snaps back to 0.
            if(_uvOffset.x > UVAnimationThreshold.x) _uvOffset.x = 0f;
        }
        else if(UVAnimationThreshold.x < 0f)
        {
            if(_uvOffset.x < UVAnimationThreshold.x) _uvOffset.x = 0f;
        }
        
        if(UVAnimationThreshold.y > 0f)
        {
            if(_uvOffset.y > UVAnimationThreshold.y) _uvOffset.y = 0f;
        }
        else if(UVAnimationThreshold.y < 0f)
        {
            if(_uvOffset.y < UVAnimationThreshold.y) _uvOffset.y = 0f;
        }

        Vector2 uv = _uvOffset;

        // When an amplitude is set, the wrapped offset becomes the sine's phase, so the texture
        // swings back and forth instead of drifting.
        if(SinusoidalAmplitude.x > 0f) uv.x = SinusoidalAmplitude.x * Mathf.Sin(uv.x);
        if(SinusoidalAmplitude.y > 0f) uv.y = SinusoidalAmplitude.y * Mathf.Sin(uv.y);


        uv += UVOffset;

        // materials[0] changes only this renderer's own material instance, while sharedMaterial
        // changes every renderer that uses that material.
        if(GetComponent<Renderer>().enabled && !affectAll)
            GetComponent<Renderer>().materials[0].SetTextureOffset(TextureName, uv);
        else if(GetComponent<Renderer>().enabled && affectAll)
            GetComponent<Renderer>().sharedMaterial.SetTextureOffset(TextureName, uv);
    }

    private void OnDestroy()
    {
        if(GetComponent<Renderer>() != null)
        {
            // Resetting to zero keeps a shared material from keeping the last offset after this
            // object is gone.
            Material material = (!affectAll) ? GetComponent<Renderer>().materials[0] : GetComponent<Renderer>().sharedMaterial;
            
            material.SetTextureOffset(TextureName, Vector2.zero);   
        }
    }

}
