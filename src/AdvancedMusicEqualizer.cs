/*
 * Turns the mix heard by the scene's AudioListener into per-band levels every frame, and uses them
 * to drive 3D bars, UI bars, peak markers, emission colour and an optional beat flash. Update runs
 * a fixed chain: sample the spectrum, sum the bins into bands, smooth the bands, test the two
 * lowest bands for a beat, then size and colour the bars and let the peak markers fall. The
 * smoothed band array is the shared state that the public getters expose to other components. The
 * bar pass raises the peak array and the peak pass lowers it, so the order of these two passes
 * matters.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdvancedMusicEqualizer : MonoBehaviour
{
    public enum AudioChannel
    {
        Left = 0,
        Right = 1
    }

    [Header("Frequency Band Reference")]
    [TextArea(12, 20)]
    public string frequencyBandGuide =
        "Band 1 - Sub Bass (20-60 Hz)\n" +
        "Deep rumbles, explosions, low-end energy.\n\n" +

        "Band 2 - Bass (60-250 Hz)\n" +
        "Kick drums, bass guitar, punch.\n\n" +

        "Band 3 - Low Mid (250-500 Hz)\n" +
        "Warmth and fullness.\n\n" +

        "Band 4 - Mid (500 Hz-2 kHz)\n" +
        "Vocals, guitars, piano.\n\n" +

        "Band 5 - Upper Mid (2-4 kHz)\n" +
        "Clarity and vocal presence.\n\n" +

        "Band 6 - Presence (4-6 kHz)\n" +
        "Attack and definition.\n\n" +

        "Band 7 - Treble (6-12 kHz)\n" +
        "Brightness and cymbals.\n\n" +

        "Band 8 - Air (12-20 kHz)\n" +
        "Sparkle and openness.";

    [Header("Audio Analysis")]
    public AudioChannel channel = AudioChannel.Left;
    public FFTWindow fftWindow = FFTWindow.BlackmanHarris;
    [Range(64, 8192)]
    public int spectrumSize = 512;
    [Range(4, 16)]
    public int numberOfBands = 8;

    [Header("3D Bars")]
    public Transform[] bars3D;

    [Header("UI Bars")]
    public Image[] uiBars;

    [Header("Animation")]
    public float heightMultiplier = 100f;
    public float smoothSpeed = 12f;
    public float minHeight = 0.1f;
    public float maxHeight = 500f;
    public bool useEmission = true;
    public float emissionIntensity = 2f;

    [Header("Colors")]
    public Gradient colorGradient;

    [Header("Peak Indicators")]
    public Transform[] peakIndicators;
    [Header("Peak Settings")]
    public float peakFallSpeed = 2f;

    [Header("Bass Enhancement")]
    public bool bassBoost = true;
    [Range(1f, 10f)]
    public float bassMultiplier = 2f;

    [Header("Beat Detection")]
    public bool enableBeatDetection = true;
    public float beatThreshold = 1.5f;
    public float beatCooldown = 0.15f;
    public bool flashCameraOnBeat = false;

    [Header("Circular Layout")]
    public bool circularLayout = false;
    public float circleRadius = 5f;
    public bool faceOutward = true;

    [Header("Debug")]
    public bool showDebug = false;

    /// <summary>
    /// Raw FFT magnitudes, one per bin; the array is sized in Start and refilled every frame.
    /// </summary>
    private float[] spectrumData;
    private float[] frequencyBands;
    /// <summary>
    /// Eased band levels. These are the only band data that the visuals, the beat test and the
    /// public getters read.
    /// </summary>
    private float[] smoothedBands;
    /// <summary>
    /// Height at which each peak marker sits. UpdateVisualizer pushes it up to the bar's height and
    /// UpdatePeakIndicators eases it back down.
    /// </summary>
    private float[] peakHeights;

    /// <summary>
    /// Seconds left before another beat may fire. It counts down every frame and goes negative
    /// while no beat occurs.
    /// </summary>
    private float beatTimer;

    /// <summary>
    /// There are eight fixed labels, so GetBandName answers only indices 0 to 7, whatever
    /// numberOfBands is.
    /// </summary>
    private readonly string[] bandNames =
    {
        "Sub Bass",
        "Bass",
        "Low Mid",
        "Mid",
        "Upper Mid",
        "Presence",
        "Treble",
        "Air"
    };

    void Start()
    {
        // GetSpectrumData needs a power-of-two length from 64 to 8192, so the Inspector value is
        // snapped; for example, 600 becomes 512. The band arrays are sized once here, so the loops
        // below rely on numberOfBands not growing after Start.
        spectrumData = new float[Mathf.ClosestPowerOfTwo(spectrumSize)];
        frequencyBands = new float[numberOfBands];
        smoothedBands = new float[numberOfBands];
        peakHeights = new float[numberOfBands];

        // Bars are placed only once, so toggling circularLayout later has no effect.
        SetupCircularLayout();
    }

    void Update()
    {
        AnalyzeAudio();
        CreateFrequencyBands();
        SmoothBands();
        DetectBeat();
        UpdateVisualizer();
        UpdatePeakIndicators();
    }

    void AnalyzeAudio()
    {
        // Reads the combined output of every playing source through the listener. The enum value 0
        // or 1 selects the left or right channel.
        AudioListener.GetSpectrumData(
            spectrumData,
            (int)channel,
            fftWindow
        );
    }

    void CreateFrequencyBands()
    {
        int current = 0;

        // Band i takes 2^(i+1) consecutive bins. With 8 bands that is 2, 4, 8, ... 256, plus 2
        // extra for the last band, which comes to exactly 512 bins.
        for (int i = 0; i < numberOfBands; i++)
        {
            int count = (int)Mathf.Pow(2, i) * 2;

            if (i == numberOfBands - 1)
                count += 2;

            float sum = 0;

            for (int j = 0; j < count; j++)
            {
                // When more bins are requested than exist, for example with 16 bands, the scan
                // stops and every later band sums to 0.
                if (current >= spectrumData.Length)
                    break;

                // Each bin is weighted by its index plus one, which lifts the higher bins. Band 0
                // becomes (s0*1 + s1*2) / 2 * 10.
                sum += spectrumData[current] * (current + 1);
                current++;
            }

            sum /= count;

            float value = sum * 10f;

            // Only the first two bands are boosted, and the boost also raises the energy the beat
            // test sees.
            if (bassBoost && i < 2)
            {
                value *= bassMultiplier;
            }

            frequencyBands[i] = value;
        }
    }

    void SmoothBands()
    {
        for (int i = 0; i < numberOfBands; i++)
        {
            // Lerp clamps its factor to 0..1. At 60 fps with smoothSpeed 12, each frame closes 20%
            // of the gap; once the factor reaches 1, the band jumps straight to the new value.
            smoothedBands[i] = Mathf.Lerp(
                smoothedBands[i],
                frequencyBands[i],
                Time.deltaTime * smoothSpeed
            );
        }
    }

    void DetectBeat()
    {
        if (!enableBeatDetection)
            return;

        beatTimer -= Time.deltaTime;

        // Beat energy is the sum of the two lowest smoothed bands, which is the same value
        // GetBassLevel returns.
        float energy =
            smoothedBands[0] +
            smoothedBands[1];

        // After a beat, further beats are ignored for beatCooldown seconds; 0.15 s is about 9
        // frames at 60 fps.
        if (energy > beatThreshold &&
            beatTimer <= 0f)
        {
            beatTimer = beatCooldown;

            if (showDebug)
                Debug.Log($"Beat Detected | Energy: {energy:F2}");

            OnBeat();
        }
    }

    void OnBeat()
    {
        if (!flashCameraOnBeat)
            return;

        // Picks a random background colour on each beat. This step is skipped when no camera is
        // tagged MainCamera.
        if (Camera.main != null)
        {
            Camera.main.backgroundColor =
                Random.ColorHSV();
        }
    }

    void UpdateVisualizer()
    {
        for (int i = 0; i < numberOfBands; i++)
        {
            // Bar height is the smoothed band times heightMultiplier, clamped to
            // minHeight..maxHeight; for example, 0.3 * 100 gives 30.
            float target =
                Mathf.Clamp(
                    smoothedBands[i] * heightMultiplier,
                    minHeight,
                    maxHeight
                );

            // Bands are spread evenly along the gradient, so with 8 bands, band 3 samples 3/7 ≈
            // 0.43. The Max stops a single band from dividing by zero.
            Color color =
                colorGradient.Evaluate((float)i / Mathf.Max(1, numberOfBands - 1));

            Update3DBar(i, target, color);
            UpdateUIBar(i, target, color);

            // Peaks are only ever pushed up here. The fall happens in UpdatePeakIndicators, which
            // runs after this in Update.
            if (target > peakHeights[i])
                peakHeights[i] = target;
        }
    }

    void Update3DBar(int index, float height, Color color)
    {
        // Missing arrays, short arrays and empty slots are all skipped, so having fewer bars than
        // bands is allowed.
        if (bars3D == null)
            return;

        if (index >= bars3D.Length)
            return;

        if (bars3D[index] == null)
            return;

        Vector3 scale =
            bars3D[index].localScale;

        scale.y = height;

        bars3D[index].localScale = scale;

        Renderer renderer =
            bars3D[index].GetComponent<Renderer>();

        if (renderer == null)
            return;

        renderer.material.color = color;

        if (useEmission)
        {
            renderer.material.EnableKeyword("_EMISSION");

            // Glow scales with the band's smoothed level but never drops below 10%, so silent
            // bands still glow faintly.
            renderer.material.SetColor(
                "_EmissionColor",
                color * emissionIntensity * Mathf.Max(smoothedBands[index], 0.1f)
            );
        }
    }

    void UpdateUIBar(int index, float height, Color color)
    {
        if (uiBars == null)
            return;

        if (index >= uiBars.Length)
            return;

        if (uiBars[index] == null)
            return;

        RectTransform rect =
            uiBars[index].rectTransform;

        Vector2 size =
            rect.sizeDelta;

        // Height goes into sizeDelta.y, so the direction the bar grows in depends on its anchors
        // and pivot.
        size.y = height;

        rect.sizeDelta = size;

        uiBars[index].color = color;
    }

    void UpdatePeakIndicators()
    {
        if (peakIndicators == null)
            return;

        // Only bands that have a non-null marker decay their stored peak.
        for (int i = 0; i < peakIndicators.Length && i < numberOfBands; i++)
        {
            if (peakIndicators[i] == null)
                continue;

            // Eases the peak toward minHeight. With peakFallSpeed 2 at 60 fps, it closes about
            // 3.3% of the gap each frame.
            peakHeights[i] = Mathf.Lerp(
                peakHeights[i],
                minHeight,
                Time.deltaTime * peakFallSpeed
            );

            Vector3 position =
                peakIndicators[i].localPosition;

            position.y = peakHeights[i];

            peakIndicators[i].localPosition =
                position;
        }
    }

    void SetupCircularLayout()
    {
        if (!circularLayout)
            return;

        if (bars3D == null)
            return;

        for (int i = 0; i < bars3D.Length; i++)
        {
            if (bars3D[i] == null)
                continue;

            // Bars are spaced evenly round the circle. With 8 bars, bar 2 sits at 90 degrees, at
            // (0, 0, circleRadius).
            float angle =
                (360f / bars3D.Length) * i *
                Mathf.Deg2Rad;

            Vector3 position =
                new Vector3(
                    Mathf.Cos(angle) * circleRadius,
                    0,
                    Mathf.Sin(angle) * circleRadius
                );

            bars3D[i].localPosition = position;

            if (faceOutward)
            {
                // LookAt turns the bar toward this object's world position, and the 180-degree
                // turn then points it away from the centre.
                bars3D[i].LookAt(transform.position);
                bars3D[i].Rotate(0, 180, 0);
            }
        }
    }

    /// <summary>
    /// Returns 0 for indices outside the band range. smoothedBands exists only after Start.
    /// </summary>
    public float GetBandValue(int bandIndex)
    {
        if (bandIndex < 0 ||
            bandIndex >= smoothedBands.Length)
        {
            return 0;
        }

        return smoothedBands[bandIndex];
    }

    public string GetBandName(int bandIndex)
    {
        if (bandIndex < 0 ||
            bandIndex >= bandNames.Length)
        {
            return "Unknown";
        }

        return bandNames[bandIndex];
    }

    public float GetBassLevel()
    {
        // Returns 0 when fewer than two bands exist.
        if (smoothedBands.Length < 2)
            return 0;

        return smoothedBands[0] + smoothedBands[1];
    }
}
