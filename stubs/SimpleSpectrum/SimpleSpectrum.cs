// Stands in for the SimpleSpectrum audio visualiser (the "EQUALIZER_" object) as GameView, RTGameView and MusicPlayer
// call it: holds the audio source and colours it is given; there is no picture to draw.
using UnityEngine;

public class SimpleSpectrum : MonoBehaviour
{
    public AudioSource audioSource;
    public Color colorMin = Color.black;
    public Color colorMax = Color.white;

    public void RebuildSpectrum() { }
}
