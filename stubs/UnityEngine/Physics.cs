// Stand-in for the Unity engine: Physics (gravity, raycasts, the fixed step of bodies, trigger and collision messages).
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

        // Pairs that overlapped after the last step, by their instance ids: (trigger, other) and (collider with a body, other
        // collider), neither a trigger; the flag tells a trigger pair.
        static Dictionary<long, (Collider, Collider, bool)> sPairs = new Dictionary<long, (Collider, Collider, bool)>();
        static Dictionary<long, (Collider, Collider, bool)> sNextPairs = new Dictionary<long, (Collider, Collider, bool)>();
        static readonly List<(string, Collider, Collider, bool)> sMessages = new List<(string, Collider, Collider, bool)>();
        // The live colliders of a step, their bodies and world boxes; the indexes of those with a body.
        static readonly List<Collider> sLive = new List<Collider>();
        static readonly List<Rigidbody> sLiveBodies = new List<Rigidbody>();
        static readonly List<Vector3> sLiveMins = new List<Vector3>(), sLiveMaxs = new List<Vector3>();
        static readonly List<int> sOthers = new List<int>();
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
            // Nearest first here; Unity leaves the order of these results undefined.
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
            // UseGlobal counts as Collide in this stub, so triggers are hit; Unity takes UseGlobal
            // from Physics.queriesHitTriggers.
            if (inC.isTrigger && inQti == QueryTriggerInteraction.Ignore) return false;
            return inC.Cast(inOrigin, inDir, inMaxDistance, out outT, out outNormal) && inC.isLive;
        }

        static void OnStep()
        {
            sBodies.RemoveAll(b => b.mIsDestroyed);
            sColliders.RemoveAll(c => c.mIsDestroyed);
            float dt = Time.fixedDeltaTime;
            for (int i = 0; i < sBodies.Count; i++) sBodies[i].Step(dt);
            StepContacts();
        }

        // Pairs of a trigger and a collider with a Rigidbody on its object or above it, and pairs of two colliders that are not
        // triggers where at least one has a Rigidbody (of their own, not the same one); overlap by world bounds, a sphere
        // trigger by its sphere. Enter, stay and exit messages; no collision response.
        static void StepContacts()
        {
            bool isCollisionHeard = IsCollisionHeard();
            sLive.Clear();
            sLiveBodies.Clear();
            sLiveMins.Clear();
            sLiveMaxs.Clear();
            sOthers.Clear();
            Vector3 min, max;
            foreach (var c in sColliders)
            {
                if (!c.isLive) continue;
                Rigidbody b = c.attachedRigidbody;
                if (b == null && !c.isTrigger && !isCollisionHeard) continue;
                c.GetBox(out min, out max);
                if (b != null) sOthers.Add(sLive.Count);
                sLive.Add(c);
                sLiveBodies.Add(b);
                sLiveMins.Add(min);
                sLiveMaxs.Add(max);
            }
            sNextPairs.Clear();
            Vector3 centre = Vector3.zero;
            float radius = 0f;
            for (int k = 0; k < sLive.Count; k++)
            {
                Collider t = sLive[k];
                Rigidbody tb = sLiveBodies[k];
                bool isTrigger = t.isTrigger, hasBody = !ReferenceEquals(tb, null);
                if (!isTrigger && !isCollisionHeard) continue;
                int id = t.GetInstanceID();
                min = sLiveMins[k];
                max = sLiveMaxs[k];
                SphereCollider sphere = isTrigger ? t as SphereCollider : null;
                if (sphere != null) sphere.GetSphere(out centre, out radius);
                foreach (int i in sOthers)
                {
                    Collider c = sLive[i];
                    if (ReferenceEquals(c, t) || (hasBody && ReferenceEquals(sLiveBodies[i], tb))) continue;
                    if (isTrigger)
                    {
                        // two triggers that each have a body: the pair is kept once, from the lower id's side
                        if (c.isTrigger && hasBody && c.GetInstanceID() < id) continue;
                    }
                    // two colliders that each have a body: likewise
                    else if (c.isTrigger || (hasBody && c.GetInstanceID() < id)) continue;
                    if (sphere != null ? Overlap(centre, radius, sLiveMins[i], sLiveMaxs[i]) : Overlap(min, max, sLiveMins[i], sLiveMaxs[i]))
                        sNextPairs[Key(t, c)] = (t, c, isTrigger);
                }
            }
            sMessages.Clear();
            foreach (var p in sPairs)
                if (!sNextPairs.ContainsKey(p.Key) && p.Value.Item1.isLive && p.Value.Item2.isLive) sMessages.Add((p.Value.Item3 ? "OnTriggerExit" : "OnCollisionExit", p.Value.Item1, p.Value.Item2, p.Value.Item3));
            foreach (var p in sNextPairs)
            {
                bool isStay = sPairs.ContainsKey(p.Key);
                string message = p.Value.Item3 ? (isStay ? "OnTriggerStay" : "OnTriggerEnter") : (isStay ? "OnCollisionStay" : "OnCollisionEnter");
                sMessages.Add((message, p.Value.Item1, p.Value.Item2, p.Value.Item3));
            }
            var swap = sPairs;
            sPairs = sNextPairs;
            sNextPairs = swap;
            foreach (var m in sMessages)
            {
                // An empty Collision in this stub; in Unity it carries the other collider, the
                // contacts and the relative velocity.
                Send(m.Item1, m.Item2, m.Item4 ? m.Item3 : (object)new Collision());
                Send(m.Item1, m.Item3, m.Item4 ? m.Item2 : (object)new Collision());
            }
        }

        static int sHeardChanges = -1;
        static bool sIsCollisionHeard;

        // Whether a behaviour has OnCollisionEnter, OnCollisionStay or OnCollisionExit (looked at again after a change of components).
        static bool IsCollisionHeard()
        {
            if (sHeardChanges == Engine.sChanges) return sIsCollisionHeard;
            sHeardChanges = Engine.sChanges;
            sIsCollisionHeard = false;
            foreach (var mb in Engine.sBehaviours)
            {
                System.Type type = mb.GetType();
                if (Engine.Find(type, "OnCollisionEnter") != null || Engine.Find(type, "OnCollisionStay") != null || Engine.Find(type, "OnCollisionExit") != null)
                {
                    sIsCollisionHeard = true;
                    break;
                }
            }
            return sIsCollisionHeard;
        }

        static long Key(Collider inA, Collider inB) { return ((long)inA.GetInstanceID() << 32) | (uint)inB.GetInstanceID(); }

        static bool Overlap(Vector3 inMinA, Vector3 inMaxA, Vector3 inMinB, Vector3 inMaxB)
        {
            return inMinA.x <= inMaxB.x && inMinB.x <= inMaxA.x && inMinA.y <= inMaxB.y && inMinB.y <= inMaxA.y
                && inMinA.z <= inMaxB.z && inMinB.z <= inMaxA.z;
        }

        // A sphere and a box: the box's point nearest the centre is within the radius.
        static bool Overlap(Vector3 inCentre, float inRadius, Vector3 inMin, Vector3 inMax)
        {
            Vector3 d = inCentre - Vector3.Max(inMin, Vector3.Min(inMax, inCentre));
            return d.sqrMagnitude <= inRadius * inRadius;
        }

        // To the collider's object and, when it differs, to the object of its Rigidbody (as Unity does).
        static void Send(string inMessage, Collider inTo, object inArg)
        {
            if (inTo.mIsDestroyed) return;
            GameObject go = inTo.gameObject;
            go.SendMessage(inMessage, inArg);
            Rigidbody b = inTo.attachedRigidbody;
            if (b != null && b.gameObject != go) b.gameObject.SendMessage(inMessage, inArg);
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
