// Stand-in for the Unity engine: particle systems (emission counted, collisions handed in by the host) and projectors.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct ParticleCollisionEvent
    {
        public Vector3 intersection, normal;
    }

    public class Projector : Behaviour { }

    /// <summary>particleCount counts the particles emitted since the last restart. The host hands in collisions
    /// with Collide, which sends OnParticleCollision as the engine's collision module does.</summary>
    public class ParticleSystem : Component
    {
        public struct EmitParams
        {
            public Vector3 rotation3D, velocity;
        }

        int mParticleCount;
        GameObject mCollided;
        List<ParticleCollisionEvent> mCollisionEvents = new List<ParticleCollisionEvent>();

        public int particleCount { get { return mParticleCount; } }
        public void Emit(int inCount) { mParticleCount += inCount; }
        public void Emit(EmitParams inParams, int inCount) { mParticleCount += inCount; }

        public void Simulate(float inTime, bool inWithChildren, bool inRestart)
        {
            if (inRestart) mParticleCount = 0;
        }

        public int GetCollisionEvents(GameObject inObject, List<ParticleCollisionEvent> inEvents)
        {
            inEvents.Clear();
            if (inObject == mCollided) inEvents.AddRange(mCollisionEvents);
            return inEvents.Count;
        }

        /// <summary>Host control: the particles hit inOther at these points; both objects get OnParticleCollision.</summary>
        public void Collide(GameObject inOther, params ParticleCollisionEvent[] inEvents)
        {
            mCollided = inOther;
            mCollisionEvents.Clear();
            mCollisionEvents.AddRange(inEvents);
            gameObject.SendMessage("OnParticleCollision", inOther);
            inOther.SendMessage("OnParticleCollision", gameObject);
        }
    }
}
