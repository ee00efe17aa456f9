using UnityEngine;

namespace Sketches.Tests
{
    /// <summary>Every test starts from a reset engine: no objects, time zero, a 1920×1080 screen.</summary>
    public abstract class EngineTest
    {
        protected EngineTest() => StandIn.Reset();

        protected static T Add<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();
    }
}
