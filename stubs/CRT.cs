// Stand-in for the CRT camera post-effect (the renderer's, not rebuilt): it holds the values set.
using UnityEngine;

public class CRT : MonoBehaviour
{
    public float NoiseX;
    public float RGBNoise;
    public float SinNoiseScale;
    public float ScanLineTail = 2f;
    public float ScanLineSpeed = 2.5f;
}
