/*
 * Plays this object's particle systems backwards. OnEnable fast-forwards them to startTime. Each
 * frame Update clears the first system with its children and re-simulates every system to a time
 * that shrinks by the elapsed time.
 */
using UnityEngine;

public class RewindParticleSystemSuperSimple : MonoBehaviour {
    public float startTime = 2;
    public float simulationSpeedScale = 1;
    ParticleSystem[] particleSystems;
    float[] simulationTimes;

    void Initialize() {
        particleSystems = GetComponentsInChildren<ParticleSystem>();
        simulationTimes = new float[particleSystems.Length];
    }

    void OnEnable() {
        if (particleSystems == null) Initialize();

        for (int i = 0; i < simulationTimes.Length; i++) {
            simulationTimes[i] = 0;
        }

        particleSystems[0].Simulate(startTime, true, false);
    }

    void Update() {
        particleSystems[0].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        for (int i = particleSystems.Length - 1; i >= 0; i--) {
            bool previousAutoRandomSeed = particleSystems[i].useAutoRandomSeed;

            // A fixed seed makes each re-simulation rebuild the same particles so successive
            // frames line up; the previous setting is restored afterwards.
            particleSystems[i].useAutoRandomSeed = false;

            particleSystems[i].Play(false);
            bool timeIsUnscaled = particleSystems[i].main.useUnscaledTime;

            float timeDelta = timeIsUnscaled ? Time.unscaledDeltaTime : Time.deltaTime;

            simulationTimes[i] -= timeDelta * particleSystems[i].main.simulationSpeed * simulationSpeedScale;
            // With startTime 2 and both speed factors at 1, after 0.5 s this simulates to 1.5 s.
            float simulationTime = startTime + simulationTimes[i];
            particleSystems[i].Simulate(simulationTime, false, false);
            particleSystems[i].useAutoRandomSeed = previousAutoRandomSeed;

            // Once the time passes zero, the system is cleared and nothing is shown.
            if (simulationTime < 0f) {
                particleSystems[i].Play(false);
                particleSystems[i].Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
    }

}
