// Stand-in for Unity's Renderer, MaterialPropertyBlock, Gizmos, AudioSource and ParticleSystem:
// nothing is drawn or heard; each keeps the state the scripts set, for the host to read.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var value) ? value : default;
    }

    public class Renderer : Component
    {
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        public void GetPropertyBlock(MaterialPropertyBlock properties) => Copy(block, properties);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => Copy(properties, block);

        static void Copy(MaterialPropertyBlock from, MaterialPropertyBlock to)
        {
            to.colors.Clear();
            foreach (var pair in from.colors) to.colors[pair.Key] = pair.Value;
        }
    }

    public static class Gizmos
    {
        public static Color color;

        /// <summary>What was drawn in the last frame.</summary>
        public static readonly List<(Color color, Vector3 from, Vector3 to)> drawn = new List<(Color, Vector3, Vector3)>();

        public static void DrawLine(Vector3 from, Vector3 to) => drawn.Add((color, from, to));
        public static void DrawRay(Vector3 from, Vector3 direction) => drawn.Add((color, from, from + direction));
    }

    public class AudioSource : Component
    {
        public float pitch = 1;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true here until Stop, unlike Unity, where it turns false once a
        /// non-looping clip has finished.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        float rateOverTimeMultiplier;

        public bool isPlaying { get; private set; }
        public EmissionModule emission => new EmissionModule(this);

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        /// <summary>A view of its system: what is written here is the system's.</summary>
        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public float rateOverTimeMultiplier
            {
                get => system.rateOverTimeMultiplier;
                set => system.rateOverTimeMultiplier = value;
            }
        }
    }
}
