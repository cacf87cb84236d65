// Stands in for the outside image effect scripts BloomAndLensFlares, Tonemapping and
// GrayscaleEffect: they only keep the fields the race cameras set.
using UnityEngine;

public enum BloomScreenBlendMode { Screen, Add }
public enum HDRBloomMode { Auto, On, Off }

public class BloomAndLensFlares : MonoBehaviour
{
    public BloomScreenBlendMode screenBlendMode = BloomScreenBlendMode.Add;
    public HDRBloomMode hdr = HDRBloomMode.Auto;
    public float sepBlurSpread = 1, useSrcAlphaAsMask, bloomIntensity = 1, bloomThreshhold = 0.5f;
    public int bloomBlurIterations = 2;
    public bool lensflares;
}

public class Tonemapping : MonoBehaviour
{
    public enum TonemapperType { SimpleReinhard, UserCurve, Hable, Photographic }
    public TonemapperType type = TonemapperType.Photographic;
    public float exposureAdjustment = 1;
}

public class GrayscaleEffect : MonoBehaviour
{
    public Shader shader;
}
