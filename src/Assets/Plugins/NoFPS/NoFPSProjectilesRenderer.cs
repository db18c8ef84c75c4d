/*
 * Draws the mesh of every projectile in flight each render pass, taking the live list from
 * NoFPSProjectiles. Each mesh sits at mPos0 advanced by velocity times the time since the last
 * fixed step, and faces along the current segment.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoFPSProjectilesRenderer : MonoBehaviour
{
    int mLayer;
    NoFPSProjectiles mProjectiles;

    void Awake()
    {
        mLayer = LayerMask.NameToLayer("Default");
        mProjectiles = GetComponent<NoFPSProjectiles>();
    }

    void OnRenderObject()
    {
        // Drawing is limited to this camera; with none set nothing is drawn.
        if (NoFPSCamera.sCamera == null)
        {
            return;
        }

        List<NoFPSProjectilesPhysics.Projectile> lActiveProjectiles = null;
        mProjectiles.RequestActiveProjectiles(ref lActiveProjectiles);
        if (lActiveProjectiles == null)
        {
            return;
        }

        NoFPSProjectilesPhysics.Projectile lProjectile;
        for (int i=0; i<lActiveProjectiles.Count; i++)
        {
            lProjectile = lActiveProjectiles[i];

            // Skips projectiles not yet stepped and those that hit something during the last fixed
            // step.
            if (lProjectile.mIsFired && !lProjectile.mIsCollided)
            {
                Graphics.DrawMesh(lProjectile.mDef.mMesh,
                                  lProjectile.mPos0 + lProjectile.mVelocity * lProjectile.mUpdateT, 
                                  Quaternion.LookRotation(lProjectile.mPos1 - lProjectile.mPos0, Vector3.up),
                                  lProjectile.mDef.mMaterial,
                                  mLayer, 
                                  NoFPSCamera.sCamera);
            }
        }
    }
}
