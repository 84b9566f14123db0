// Stand-in for the Unity engine (UnityEngine): renderers, particles, animation and audio; nothing is drawn or heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new();
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        private readonly List<Burst> _bursts = new() { new Burst() };

        public bool isPlaying { get; private set; }
        public EmissionModule emission => new(this);

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public struct Burst
        {
            public int cycleCount;
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system) => _system = system;

            public Burst GetBurst(int index) => _system._bursts[index];
            public void SetBurst(int index, Burst burst) => _system._bursts[index] = burst;
        }
    }

    public struct LOD
    {
        public Renderer[] renderers;
    }

    public class LODGroup : Component
    {
        [SerializeField] private LOD[] _lods = { new LOD { renderers = new Renderer[0] } };

        public LOD[] GetLODs() => (LOD[])_lods.Clone();
        public void SetLODs(LOD[] lods) => _lods = lods;
    }

    public struct AnimatorStateInfo
    {
        internal string Name;

        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => Name == name;
    }

    /// <summary>Holds its bool parameters; no state machine runs.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _bools = new();

        public Avatar avatar;

        public bool GetBool(string name) => _bools.TryGetValue(name, out bool value) && value;
        public void SetBool(string name, bool value) => _bools[name] = value;
        public void SetTrigger(string name)
        {
        }

        /// <summary>
        /// Always reports a finished Idle state whatever the layer index, whereas Unity reports the
        /// state that the given layer is in.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new() { Name = "Idle", normalizedTime = 1f };
    }

    /// <summary>Keeps what it was asked to play: the last clip and how many one-shots.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        public bool isPlaying { get; private set; }
        public int OneShots { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop is called, whereas in Unity it turns false when the clip
        /// ends.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            if (oneShot != null)
            {
                OneShots++;
            }
        }
    }
}
