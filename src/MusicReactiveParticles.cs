/*
 * Drives one particle system's emission rate, start size, start speed and start colour from a
 * single band of an AdvancedMusicEqualizer. Each frame, the band value is eased again locally and
 * then mapped through clamped linear formulas.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class MusicReactiveParticles : MonoBehaviour
{
    [Header("Audio Source")]
    public AdvancedMusicEqualizer visualizer;

    [Header("Frequency Band")]
    [Range(0, 7)]
    public int frequencyBand = 1; // Bass anpassbar

    [Header("Emission")]
    public float emissionMultiplier = 300f;
    public float minEmission = 5f;
    public float maxEmission = 500f;

    [Header("Particle Size")]
    public float sizeMultiplier = 3f;
    public float minSize = 0.2f;
    public float maxSize = 5f;

    [Header("Particle Speed")]
    public float speedMultiplier = 10f;
    public float minSpeed = 1f;
    public float maxSpeed = 25f;

    [Header("Color Reaction")]
    public bool reactToColor = true;
    public Gradient musicGradient;

    [Header("Smoothing")]
    [Range(1f, 20f)]
    public float smoothSpeed = 8f;

    private ParticleSystem particles;

    private ParticleSystem.EmissionModule emission;
    private ParticleSystem.MainModule main;

    private float currentValue;

    void Start()
    {
        particles = GetComponent<ParticleSystem>();

        // These module structs forward writes to the particle system, so assigning their
        // properties later changes the system itself.
        emission = particles.emission;
        main = particles.main;
    }

    void Update()
    {
        if (visualizer == null)
            return;

        // Out-of-range bands return 0, so emission, size and speed settle at their minimums.
        float target = visualizer.GetBandValue(frequencyBand);

        currentValue = Mathf.Lerp(
            currentValue,
            target,
            Time.deltaTime * smoothSpeed
        );

        UpdateEmission();
        UpdateSize();
        UpdateSpeed();
        UpdateColor();
    }

    void UpdateEmission()
    {
        // For example, a value of 0.5 times 300 gives 150 particles per second, which is then
        // clamped to 5..500.
        emission.rateOverTime =
            Mathf.Clamp(
                currentValue * emissionMultiplier,
                minEmission,
                maxEmission
            );
    }

    void UpdateSize()
    {
        // Size starts at minSize and grows linearly: a value of 0.5 gives 0.2 + 1.5 = 1.7.
        main.startSize =
            Mathf.Clamp(
                minSize + currentValue * sizeMultiplier,
                minSize,
                maxSize
            );
    }

    void UpdateSpeed()
    {
        main.startSpeed =
            Mathf.Clamp(
                minSpeed + currentValue * speedMultiplier,
                minSpeed,
                maxSpeed
            );
    }

    void UpdateColor()
    {
        if (!reactToColor)
            return;

        // A band value of 0.1 already reaches the end of the gradient.
        main.startColor =
            musicGradient.Evaluate(Mathf.Clamp01(currentValue * 10f));
    }
}
