/*
 * Static helpers for bodies moved by their own velocity vectors: a ForceMode-style velocity
 * update, a mass estimate from collider volumes times a density, and a swept test between two
 * moving spheres. On contact, the sphere test writes post-impact positions and velocities into a
 * results object supplied by the caller. The volume helpers feed only GetVolumeMass, and nothing
 * here keeps shared state.
 */
using UnityEngine;

public static class NoUtilPhysics
{
    /// <summary>
    /// Force divides by mass and scales by the fixed step, Acceleration scales by the step only,
    /// Impulse divides by mass only, and VelocityChange adds the force as is; e.g. Force 10 on mass
    /// 2 with a 0.02 step adds 0.1.
    /// </summary>
    public static void    AddForce               ( Vector3   inForce, ForceMode inForceMode, ref Vector3 inBodyVelocity, float inBodyMass=1f )
    {
        switch ( inForceMode )
        {
            case ForceMode.Force       : inBodyVelocity += inForce / inBodyMass * Time.fixedDeltaTime; break;
            case ForceMode.Acceleration: inBodyVelocity += inForce * Time.fixedDeltaTime;              break;
            case ForceMode.Impulse     : inBodyVelocity += inForce / inBodyMass;               break;
            case ForceMode.VelocityChange: inBodyVelocity += inForce;                          break;
        }
    }

    static float            BoxVolume              ( Vector3   size)
    {
        return  size.x*size.y*size.z;
    }

    static float            CylinderVolume         ( float     h, float   r)
    {
        return h*r*r*Mathf.PI;
    }

    static float            CapsuleVolume          ( float     h, float   r)
    {
        // The hemispheres take 2r of the height, so a height no greater than the diameter counts
        // as a sphere; h 2, r 0.5 gives about 0.524 + 0.785.
        float   cylinder_h  = h-(2f*r);
        float   v0          = SphereVolume(r);
        if ( cylinder_h <= 0f )
            return v0;
        float   v1          = CylinderVolume(cylinder_h,r);
        return v0+v1;
    }

    /// <summary>
    /// Every collider on inRoot and its children is scaled by inRoot's localScale alone; no
    /// colliders gives 0.
    /// </summary>
    public static float     GetVolumeMass          ( Transform inRoot, float inDensity=1f )
    {
        Collider[]  cols    = inRoot.GetComponentsInChildren<Collider>();
        float       total0  = 0f;
        for ( int i = 0; i < cols.Length; i++ )
            total0 += GetVolume(cols[i],inRoot.localScale);
        return  total0*inDensity;
    }

    static float            GetVolume              ( Collider  c, Vector3 scale )
    {
        if (c is BoxCollider )
            return BoxVolume(Vector3.Scale((c as BoxCollider).size,scale));
        // Mesh colliders use their world-space bounding box, so scale is not applied again and the
        // box enclosing the mesh is measured.
        if (c is MeshCollider )
            return BoxVolume(c.bounds.extents*2f);
        // Radii take the largest scale axis: scale (1,3,2) turns radius 0.5 into 1.5.
        float   scale_total = Mathf.Max(scale.x,Mathf.Max(scale.y,scale.z));
        if ( c is SphereCollider )
            return SphereVolume((c as SphereCollider).radius*scale_total);
        if ( c is CapsuleCollider )
        {
            CapsuleCollider cc = c as CapsuleCollider;
            // direction (0 x, 1 y, 2 z) picks the axis the height scales by.
            return CapsuleVolume(cc.height*scale[cc.direction],cc.radius*scale_total);
        }
        if ( c is CharacterController )
        {
            CharacterController ccc = c as CharacterController;
            return CapsuleVolume(ccc.height*scale.y,ccc.radius*scale_total);
        }
        Debug.Log("Invalid attempt to get volume of "+c.GetType().Name,c.gameObject);
        return 0f;
    }

    static float            SphereVolume           ( float     r )
    {
        return r*r*r*Mathf.PI*(4f/3f);
    }

    // Only checks for inial intersect.  Sphere A is ALWAYS the first pair

    public static bool     SphereCollision         ( Vector3   inSphereAPos0, Vector3 inSphereAVel,
                                                     Vector3   inSphereBPos0, Vector3 inSphereBVel,
                                                     float     inRadiusA, float inRadiusB,
                                                     float     inMassA, float inMassB,
                                                     ref SphereCollisionResults inResults, float inElastic=1f )
    {
        // Coincident centres give no direction to separate along, so A is nudged along its
        // velocity.
        if ( inSphereAPos0 == inSphereBPos0 )
            inSphereAPos0 += inSphereAVel.normalized*0.0001f;

        float   d = Vector3.Distance(inSphereAPos0,inSphereBPos0);
        // Overlapping spheres are pushed apart equally along the centre line, so the sweep starts
        // from a 0.001 gap.
        if ( d < (inRadiusA+inRadiusB)+0.001f )
        {
            Vector3	dir = Vector3.Normalize(inSphereBPos0-inSphereAPos0);
            float	ov	= ((inRadiusA+inRadiusB)+0.001f)-d;
            inSphereAPos0 += dir*(ov*-0.5f);
            inSphereBPos0 += dir*(ov*0.5f);
            d = (inRadiusA+inRadiusB)+0.001f;
        }

        // Velocities are displacements for this call; these free-motion values are what the caller
        // gets when false is returned.
        inResults.mPosA = inSphereAPos0+inSphereAVel;
        inResults.mPosB = inSphereBPos0+inSphereBVel;
        inResults.mVelA = inSphereAVel;
        inResults.mVelB = inSphereBVel;
        Vector3 original_posA = inResults.mPosA;
        Vector3 original_posB = inResults.mPosB;

        // Subtracting B's displacement makes A move relative to a still B, and d becomes the
        // surface gap that the relative move must cover.
        inResults.mPosA -= inResults.mPosB-inSphereBPos0;
        float   use_r = inRadiusA+inRadiusB;
        d -= use_r;

        // Not within initial sphere?

        if ( Vector3.Distance(inSphereAPos0,inResults.mPosA) < d )
        {
            inResults.mPosA = original_posA;
            return false;
        }

        // Does A past past B?

        Vector3 A           = Vector3.Normalize(inResults.mPosA-inSphereAPos0);
        Vector3 B           = inSphereBPos0-inSphereAPos0;
        float   dot_A_C     = Vector3.Dot(A,B);
        // This is a ray test against radius rA+rB around B: a non-positive projection means moving
        // apart, a perpendicular distance at or beyond that radius means a miss, and adj is the
        // distance to first touch.
        if ( dot_A_C <= 0f )
        {
            inResults.mPosA = original_posA;
            return false;
        }
        float   hypot       = B.magnitude;
        float   hypot2      = hypot*hypot;
        float   opp2        = dot_A_C*dot_A_C;
        if ( (hypot2-opp2) >= (use_r*use_r) )
        {
            inResults.mPosA = original_posA;
            return false;
        }
        float   side_2      = (use_r*use_r)-(hypot2-opp2);
        if ( side_2 < 0f )
        {
            inResults.mPosA = original_posA;
            return false;
        }
        float   side        = Mathf.Sqrt(side_2);
        float   adj         = dot_A_C-side;

        // Is impact past target?

        float dist0 = Vector3.Distance(inSphereAPos0,inResults.mPosA);
        if ( dist0 < adj )
        {
            inResults.mPosA = original_posA;
            return false;
        }

        float cur_dist      = Vector3.Distance(inSphereAPos0,inResults.mPosA);
        inResults.mPosA     = inSphereAPos0+A*adj;

        // approximate the advancement to init contact point

        float   ratio       = adj/cur_dist;
        // ratio is the fraction of the step at which contact happens; with adj 1 and a relative
        // move of 4, each sphere covers a quarter of its path.
        inResults.mPosA     = inSphereAPos0+((original_posA-inSphereAPos0)*ratio);
        inResults.mPosB     = inSphereBPos0+((inResults.mPosB-inSphereBPos0)*ratio);
        inResults.mVelA     = inSphereAVel;
        inResults.mVelB     = inSphereBVel;

        // figure out new directions

        Vector3 K0_normal   = Vector3.Normalize(inResults.mPosB-inResults.mPosA);
        Vector3	V0			= original_posA-inResults.mPosA;
        Vector3	VB0			= original_posB-inResults.mPosB;
        float	dot0	    = Vector3.Dot(V0,K0_normal);
        float	dot1	    = Vector3.Dot(VB0,K0_normal);
        // This is an exchange along the contact normal: for masses of 1, with A's normal part 1
        // and B's 0, A's part drops to 0 and B gains 1.
        float	colision_force   = 2f*(dot0-dot1)/(inMassA+inMassB);
        V0 -= colision_force*inMassB*K0_normal;
        VB0 += colision_force*inMassA*K0_normal;

        // balance forces between prev vel and new vel

        float   va_mag      = inSphereAVel.magnitude;
        float   vb_mag      = inSphereBVel.magnitude;
        float   total       = va_mag+vb_mag;
        float   V0_mag      = V0.magnitude;
        float   VB0_mag     = VB0.magnitude;
        // Directions are kept, but the summed input speed is split by each side's new magnitude,
        // and positions advance by the unused 1 - ratio of the step.
        float   ratio0 		= V0_mag/(V0_mag+VB0_mag);
        float   ratio1 		= 1f-ratio0;
        inResults.mVelA = V0;
        inResults.mVelB = VB0;
        inResults.mVelVecA = V0.normalized;
        inResults.mVelVecB = VB0.normalized;

        // Use previous impact position offset and dam to new directions

        inResults.mPosA += inResults.mVelVecA*(total*ratio0*(1f-ratio));
        inResults.mPosB += inResults.mVelVecB*(total*ratio1*(1f-ratio));
        inResults.mVelA = inResults.mVelVecA*(total*ratio0);
        inResults.mVelB = inResults.mVelVecB*(total*ratio1);

        // Deviate new vel from elasticity

        inElastic = Mathf.Clamp(inElastic,0f,1f);
        // Below 1, both velocities move toward their average, and at 0 they match.
        if ( inElastic != 1f )
        {
            Vector3 non_elastic = (inResults.mVelA+inResults.mVelB)*0.5f;
            inResults.mVelA = Vector3.Lerp(non_elastic,inResults.mVelA,inElastic);
            inResults.mVelB = Vector3.Lerp(non_elastic,inResults.mVelB,inElastic);
        }

        return    true;
    }

    /// <summary>
    /// The caller must pass an existing instance; mVelVecA and mVelVecB are written only when
    /// contact is found.
    /// </summary>
    public class            SphereCollisionResults
    {
        public Vector3          mContactPosA;
        public Vector3          mContactPosB;
        public Vector3			mPosA;
        public Vector3			mPosB;
        public Vector3			mVelA;
        public Vector3			mVelB;
        public Vector3			mVelVecA;                           // normalized vel
        public Vector3			mVelVecB;
    }
}
