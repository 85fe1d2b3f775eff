/*
 * EmitParticles only sets the remaining emit time. Update then adds particles at a fixed rate and
 * moves every live one, keeping them all in a plain list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Coin particles: EmitParticles spawns them at this object for the given time, and each one flies
/// to particleMagnet (or stays put without one) and dies when it gets there.
/// </summary>
public class MetallicParticleController : MonoBehaviour
{
    public RectTransform particleMagnet;
    public bool EaseOutCubic;

    [SerializeField] private float _particlesPerSecond = 40f;
    [SerializeField] private float _flightTime = 0.8f;

    private class Particle
    {
        public Vector3 Start;
        public Vector3 Position;
        public float Age;
    }

    private readonly List<Particle> _particles = new List<Particle>();
    private float _emitTimeLeft;
    /// <summary>
    /// Fractional particles carry over between frames. At 40 per second and 60 frames per second,
    /// each frame adds about 0.67, so two particles come out every three frames.
    /// </summary>
    private float _toEmit;

    /// <summary>
    /// A new call replaces the time left rather than adding to it.
    /// </summary>
    public void EmitParticles(float duration)
    {
        _emitTimeLeft = duration;
    }

    private void Update()
    {
        var deltaTime = Time.deltaTime;
        if (_emitTimeLeft > 0)
        {
            _emitTimeLeft -= deltaTime;
            for (_toEmit += _particlesPerSecond * deltaTime; _toEmit >= 1; _toEmit--)
                _particles.Add(new Particle { Start = transform.position, Position = transform.position });
        }

        var target = particleMagnet != null ? particleMagnet.position : transform.position;
        // The loop runs backward so that RemoveAt doesn't skip the next particle.
        for (var i = _particles.Count - 1; i >= 0; i--)
        {
            var particle = _particles[i];
            particle.Age += deltaTime;
            // With a flight time of 0.8, a particle aged 0.4 is at t = 0.5, or 0.875 with the
            // cubic ease.
            var t = Mathf.Clamp01(particle.Age / _flightTime);
            if (EaseOutCubic)
                t = 1 - (1 - t) * (1 - t) * (1 - t);
            particle.Position = Vector3.Lerp(particle.Start, target, t);
            if (particle.Age >= _flightTime)
                _particles.RemoveAt(i);
        }
    }
}
