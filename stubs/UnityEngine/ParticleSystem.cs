// Stand-in for UnityEngine (Unity 4.6 API): ParticleSystem and its Particle. Nothing is emitted; settings are kept.
namespace UnityEngine
{
    /// <summary>
    /// Play, Stop, Emit and the other playback methods have empty bodies, and GetParticles always
    /// returns 0, so no particle ever exists, unlike Unity, which simulates and emits them. The
    /// settings are only stored.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }

            public Vector3 velocity { get; set; }

            public float size { get; set; }

            public float rotation { get; set; }

            public Vector3 axisOfRotation { get; set; }

            public float lifetime { get; set; }

            public float startLifetime { get; set; }
        }

        public float time { get; set; }

        public bool enableEmission { get; set; } = true;

        public float emissionRate { get; set; } = 10f;

        public float startDelay { get; set; }

        public float startLifetime { get; set; } = 5f;

        public float startSpeed { get; set; } = 5f;

        public float startSize { get; set; } = 1f;

        public Color startColor { get; set; } = Color.white;

        public void Play()
        {
        }

        public void Play(bool withChildren)
        {
        }

        public void Pause()
        {
        }

        public void Stop()
        {
        }

        public void Stop(bool withChildren)
        {
        }

        public void Clear()
        {
        }

        public void Clear(bool withChildren)
        {
        }

        public void Simulate(float t, bool withChildren, bool restart)
        {
        }

        public void Emit(int count)
        {
        }

        public void Emit(Particle particle)
        {
        }

        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
        {
        }

        /// <summary>No particles are alive.</summary>
        public int GetParticles(Particle[] particles)
        {
            return 0;
        }

        public void SetParticles(Particle[] particles, int size)
        {
        }
    }
}
