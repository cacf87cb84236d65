/*
 * Serializable settings records for car headlights and brake lights, holding type, flare,
 * position, intensity, range and color values.
 */
using UnityEngine;

[System.Serializable]
public class CarHeadLightInfo
{
    public LightType Type;
    public Light Light
    {
        get { return _Light; }
        set { _Light = value; }
    }
    public Flare HeadLightFlare;
    public Vector3 LocalPosition=Vector3.zero;
    public float SpotAngle=70f;
    public float Range=22f;
    public float DayIntensity=1f;
    public float NightIntensity=3.5f;
    public Color LightColor=Color.white;
    public LightRenderMode lightRenderMode;
    /// <summary>
    /// A mask of -1 sets every bit, so all layers are included by default.
    /// </summary>
    public LayerMask myLayerMask = -1;

    /// <summary>
    /// Private and unmarked, so Unity leaves it unserialized; the reference is reached only through
    /// the Light property.
    /// </summary>
    private Light _Light;
}

[System.Serializable]
public class CarBrakeLightInfo
{
    public LightType Type = LightType.Point;
    public Light Light
    {
        get { return _Light; }
        set { _Light = value; }
    }

    public Flare BrakeFlare;
    public Vector3 LocalPosition=Vector3.zero;
    public float OnIntensity=8f;
    public float OnRange=8f;
    public float OffIntensity=2f;
    public float OffRange=2f;
    public Color LightColor=Color.red;
    public LayerMask myLayerMask = -1;

    private Light _Light;
}
