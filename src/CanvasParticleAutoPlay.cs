/*
 * Restarts the attached particle system from an empty state each time the object is enabled, and
 * on disable stops it and its children, clearing every live particle.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CanvasParticleAutoPlay : MonoBehaviour
{
    private ParticleSystem particleSystemInstance;

    private void Awake()
    {
        particleSystemInstance =
            GetComponent<ParticleSystem>();
    }

    private void OnEnable()
    {
        particleSystemInstance.Clear();
        particleSystemInstance.Play();
    }

    private void OnDisable()
    {
        particleSystemInstance.Stop(
            true,
            ParticleSystemStopBehavior.StopEmittingAndClear
        );
    }
}
