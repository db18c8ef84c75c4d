// Stand-in for the Unity engine: Physics (gravity, raycasts, the fixed step of bodies and trigger messages).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        static readonly Vector3 kGravity = new Vector3(0f, -9.81f, 0f);

        public static Vector3 gravity = kGravity;

        // Every body and collider made (prefab assets, inactive and destroyed ones too); queries skip those not live.
        internal static readonly List<Rigidbody> sBodies = new List<Rigidbody>();
        internal static readonly List<Collider> sColliders = new List<Collider>();

        // Trigger pairs (trigger, other) whose bounds overlapped after the last step, by their instance ids.
        static Dictionary<long, (Collider, Collider)> sPairs = new Dictionary<long, (Collider, Collider)>();
        static Dictionary<long, (Collider, Collider)> sNextPairs = new Dictionary<long, (Collider, Collider)>();
        static readonly List<(string, Collider, Collider)> sMessages = new List<(string, Collider, Collider)>();
        static readonly List<Collider> sOthers = new List<Collider>();
        static readonly List<Rigidbody> sOtherBodies = new List<Rigidbody>();
        static readonly List<Vector3> sOtherMins = new List<Vector3>(), sOtherMaxs = new List<Vector3>();
        static readonly List<RaycastHit> sHits = new List<RaycastHit>();

        static Physics()
        {
            Engine.sReset += OnReset;
            Engine.sPhysicsStep += OnStep;
        }

        public static bool Raycast(Vector3 inOrigin, Vector3 inDirection, float inMaxDistance, int inLayerMask)
        {
            Vector3 d = inDirection.normalized;
            float t;
            Vector3 n;
            foreach (var c in sColliders)
                if (Cast(c, inOrigin, d, inMaxDistance, inLayerMask, QueryTriggerInteraction.UseGlobal, out t, out n)) return true;
            return false;
        }

        public static bool Raycast(Vector3 inOrigin, Vector3 inDirection, out RaycastHit outHit, float inMaxDistance, int inLayerMask,
            QueryTriggerInteraction inQueryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            outHit = new RaycastHit();
            Vector3 d = inDirection.normalized;
            float t;
            Vector3 n;
            foreach (var c in sColliders)
            {
                // the nearest hit so far shortens the ray for the rest
                if (!Cast(c, inOrigin, d, inMaxDistance, inLayerMask, inQueryTriggerInteraction, out t, out n)) continue;
                inMaxDistance = t;
                outHit = Hit(c, inOrigin, d, t, n);
            }
            return outHit.collider != null;
        }

        // Every hit, nearest first, as many as the array holds.
        public static int RaycastNonAlloc(Vector3 inOrigin, Vector3 inDirection, RaycastHit[] outResults, float inMaxDistance, int inLayerMask,
            QueryTriggerInteraction inQueryTriggerInteraction)
        {
            sHits.Clear();
            Vector3 d = inDirection.normalized;
            float t;
            Vector3 n;
            foreach (var c in sColliders)
                if (Cast(c, inOrigin, d, inMaxDistance, inLayerMask, inQueryTriggerInteraction, out t, out n)) sHits.Add(Hit(c, inOrigin, d, t, n));
            sHits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int count = System.Math.Min(sHits.Count, outResults.Length);
            for (int i = 0; i < count; i++) outResults[i] = sHits[i];
            return count;
        }

        static RaycastHit Hit(Collider inCollider, Vector3 inOrigin, Vector3 inDir, float inT, Vector3 inNormal)
        {
            return new RaycastHit { point = inOrigin + inDir * inT, normal = inNormal, distance = inT, collider = inCollider };
        }

        // Layer and trigger rule first (cheap), then the shape, then liveness (a walk up the hierarchy).
        static bool Cast(Collider inC, Vector3 inOrigin, Vector3 inDir, float inMaxDistance, int inLayerMask, QueryTriggerInteraction inQti,
            out float outT, out Vector3 outNormal)
        {
            outT = 0f;
            outNormal = Vector3.zero;
            if (inC.mIsDestroyed || (inLayerMask & (1 << inC.gameObject.layer)) == 0) return false;
            if (inC.isTrigger && inQti == QueryTriggerInteraction.Ignore) return false;
            return inC.Cast(inOrigin, inDir, inMaxDistance, out outT, out outNormal) && inC.isLive;
        }

        static void OnStep()
        {
            sBodies.RemoveAll(b => b.mIsDestroyed);
            sColliders.RemoveAll(c => c.mIsDestroyed);
            float dt = Time.fixedDeltaTime;
            for (int i = 0; i < sBodies.Count; i++) sBodies[i].Step(dt);
            StepTriggers();
        }

        // Pairs of a trigger and a collider with a Rigidbody on its object or above it; overlap by world bounds.
        static void StepTriggers()
        {
            sOthers.Clear();
            sOtherBodies.Clear();
            sOtherMins.Clear();
            sOtherMaxs.Clear();
            Vector3 min, max;
            foreach (var c in sColliders)
            {
                if (!c.isLive) continue;
                Rigidbody b = c.attachedRigidbody;
                if (b == null) continue;
                c.GetBox(out min, out max);
                sOthers.Add(c);
                sOtherBodies.Add(b);
                sOtherMins.Add(min);
                sOtherMaxs.Add(max);
            }
            sNextPairs.Clear();
            foreach (var t in sColliders)
            {
                if (!t.isTrigger || !t.isLive) continue;
                Rigidbody tb = t.attachedRigidbody;
                t.GetBox(out min, out max);
                for (int i = 0; i < sOthers.Count; i++)
                {
                    Collider c = sOthers[i];
                    if (c == t || (tb != null && sOtherBodies[i] == tb)) continue;
                    // two triggers that each have a body: the pair is kept once, from the lower id's side
                    if (c.isTrigger && tb != null && c.GetInstanceID() < t.GetInstanceID()) continue;
                    if (Overlap(min, max, sOtherMins[i], sOtherMaxs[i])) sNextPairs[Key(t, c)] = (t, c);
                }
            }
            sMessages.Clear();
            foreach (var p in sPairs)
                if (!sNextPairs.ContainsKey(p.Key) && p.Value.Item1.isLive && p.Value.Item2.isLive) sMessages.Add(("OnTriggerExit", p.Value.Item1, p.Value.Item2));
            foreach (var p in sNextPairs)
                if (!sPairs.ContainsKey(p.Key)) sMessages.Add(("OnTriggerEnter", p.Value.Item1, p.Value.Item2));
            var swap = sPairs;
            sPairs = sNextPairs;
            sNextPairs = swap;
            foreach (var m in sMessages)
            {
                Send(m.Item1, m.Item2, m.Item3);
                Send(m.Item1, m.Item3, m.Item2);
            }
        }

        static long Key(Collider inA, Collider inB) { return ((long)inA.GetInstanceID() << 32) | (uint)inB.GetInstanceID(); }

        static bool Overlap(Vector3 inMinA, Vector3 inMaxA, Vector3 inMinB, Vector3 inMaxB)
        {
            return inMinA.x <= inMaxB.x && inMinB.x <= inMaxA.x && inMinA.y <= inMaxB.y && inMinB.y <= inMaxA.y
                && inMinA.z <= inMaxB.z && inMinB.z <= inMaxA.z;
        }

        // To the collider's object and, when it differs, to the object of its Rigidbody (as Unity does).
        static void Send(string inMessage, Collider inTo, Collider inOther)
        {
            if (inTo.mIsDestroyed) return;
            GameObject go = inTo.gameObject;
            go.SendMessage(inMessage, inOther);
            Rigidbody b = inTo.attachedRigidbody;
            if (b != null && b.gameObject != go) b.gameObject.SendMessage(inMessage, inOther);
        }

        static void OnReset()
        {
            gravity = kGravity;
            sBodies.Clear();
            sColliders.Clear();
            sPairs.Clear();
            sNextPairs.Clear();
        }
    }
}
