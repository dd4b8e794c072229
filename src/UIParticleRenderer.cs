/*
 * Mirrors a ParticleSystem's live particles as UI Images under a canvas on each LateUpdate. It
 * copies the particles into a reusable buffer and grows a pool of Image objects to match the
 * count. Position, size and colour are then copied onto the pooled images. Spare images are
 * disabled rather than destroyed, and OnDestroy destroys all pooled image objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ParticleSystem))]
public class UIParticleRenderer : MonoBehaviour
{
    public Canvas canvas;
    public Sprite particleSprite;

    private ParticleSystem particleSystemRef;
    private ParticleSystem.Particle[] particles;
    private readonly List<Image> images = new List<Image>();

    void Awake()
    {
        particleSystemRef = GetComponent<ParticleSystem>();
    }

    void LateUpdate()
    {
        if (canvas == null || particleSprite == null) return;

        int count = particleSystemRef.particleCount;

        // The buffer only grows, and is reused whenever it is already large enough.
        if (particles == null || particles.Length < count)
            particles = new ParticleSystem.Particle[count];

        // GetParticles returns how many particles it actually copied, and only that many are
        // drawn.
        count = particleSystemRef.GetParticles(particles);

        while (images.Count < count)
        {
            var go = new GameObject("UIParticle");
            go.transform.SetParent(canvas.transform, false);

            var img = go.AddComponent<Image>();
            img.sprite = particleSprite;
            img.raycastTarget = false;

            images.Add(img);
        }

        for (int i = 0; i < images.Count; i++)
        {
            if (i < count)
            {
                var p = particles[i];
                var img = images[i];

                img.enabled = true;

                var rt = img.rectTransform;
                // The particle's position is used as-is for the anchored position, and z is
                // dropped.
                rt.anchoredPosition = p.position;
                // Only the scale follows the particle size; the image rect keeps its default size.
                rt.localScale = Vector3.one * p.GetCurrentSize(particleSystemRef);

                img.color = p.GetCurrentColor(particleSystemRef);
            }
            else
            {
                images[i].enabled = false;
            }
        }
    }

    void OnDestroy()
    {
        foreach (var img in images)
        {
            if (img != null)
                Destroy(img.gameObject);
        }
    }
}
