/*
 * Analyses the spectrum of the AudioSource on this same GameObject and scales the bars in y to
 * eased per-band levels every frame. Update samples the spectrum, groups the bins into bands,
 * eases each band toward its new value, then writes the heights, so each step reads the array that
 * the previous step filled.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicEqualizer : MonoBehaviour
{
    [Header("Spectrum Settings")]
    [Range(64, 8192)]
    public int spectrumSize = 512;

    public FFTWindow fftWindow = FFTWindow.BlackmanHarris;

    [Header("Frequency Bands")]
    [Range(4, 16)]
    public int numberOfBands = 8;

    [Header("Visualization")]
    public Transform[] bars;
    public float heightMultiplier = 50f;
    public float smoothSpeed = 10f;
    public float minHeight = 0.1f;

    private AudioSource audioSource;

    private float[] spectrumData;
    private float[] frequencyBands;
    private float[] bandBuffers;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();

        spectrumData =
            new float[Mathf.ClosestPowerOfTwo(spectrumSize)];

        frequencyBands =
            new float[numberOfBands];

        bandBuffers =
            new float[numberOfBands];

        // This is only a warning: the visual loop uses the shorter of the two counts.
        if (bars.Length != numberOfBands)
        {
            Debug.LogWarning(
                "Number of bars should match number of bands."
            );
        }
    }

    void Update()
    {
        AnalyzeAudio();
        CreateFrequencyBands();
        SmoothBands();
        UpdateVisualizer();
    }

    // ===============================
    // FFT ANALYSIS
    // ===============================

    void AnalyzeAudio()
    {
        // Channel 0 is always read, so stereo sources show only their first channel.
        audioSource.GetSpectrumData(
            spectrumData,
            0,
            fftWindow
        );
    }

    // ===============================
    // FREQUENCY BANDS
    // ===============================

    void CreateFrequencyBands()
    {
        int currentSample = 0;

        for (int i = 0; i < numberOfBands; i++)
        {
            // Bins are grouped in a doubling series of 2, 4, 8 and so on, with 2 extra bins for
            // the last band.
            int sampleCount =
                (int)Mathf.Pow(2, i) * 2;

            if (i == numberOfBands - 1)
                sampleCount += 2;

            float average = 0;

            for (int j = 0; j < sampleCount; j++)
            {
                if (currentSample >= spectrumData.Length)
                    break;

                average += spectrumData[currentSample] *
                    (currentSample + 1);

                currentSample++;
            }

            // The sum is divided by the total bins consumed so far, not by this band's own count.
            // Band 1 reads bins 2 to 5 and is divided by 6; band 2 is divided by 14.
            average /= currentSample;

            frequencyBands[i] =
                average * 10f;
        }
    }

    // ===============================
    // SMOOTHING
    // ===============================

    void SmoothBands()
    {
        for (int i = 0; i < numberOfBands; i++)
        {
            // Lerp clamps its factor, so a large deltaTime snaps the band straight to its target.
            bandBuffers[i] =
                Mathf.Lerp(
                    bandBuffers[i],
                    frequencyBands[i],
                    Time.deltaTime * smoothSpeed
                );
        }
    }

    // ===============================
    // VISUAL UPDATE
    // ===============================

    void UpdateVisualizer()
    {
        for (int i = 0; i < bars.Length && i < numberOfBands; i++)
        {
            if (bars[i] == null)
                continue;

            Vector3 scale =
                bars[i].localScale;

            // Only a lower bound applies, so loud bands can grow without limit.
            scale.y =
                Mathf.Max(
                    minHeight,
                    bandBuffers[i] * heightMultiplier
                );

            bars[i].localScale = scale;
        }
    }
}
