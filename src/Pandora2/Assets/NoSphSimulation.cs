/*
 * Runs a 2D particle fluid in the editor and saves its state and frames to JSON files. Init
 * allocates fixed 5000-slot pools; AddParticles scatters batches inside the bounds; Step advances
 * one 1/30 s frame in seven substeps of gravity, integration, density and pressure with neighbour
 * lists, relaxation of positions and a push-back from the bounds. SaveInitialState and
 * LoadInitialState round-trip each particle's fields by index-keyed names. BakeFrame writes the
 * current positions to a numbered file and advances an attached Animation by one frame so the
 * animated objects stay in step with the baked frames.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using Hashtable = System.Collections.Hashtable;

[ExecuteInEditMode]
public class NoSphSimulation : MonoBehaviour
{
	#region Public Vars

	public bool mIsUpdating = false;

	#endregion // Public Vars

	#region Constants

	const float kViewWidth = 5;
	const float kViewHeight = 5;
	const float kPi = (float)Math.PI;

	// add/simulation parameters:
	const int kMaxParticleCount = 5000;
	const float kRestDensity = 82;
	const float kStiffness = 0.08F;
	const float kNearStiffness = 0.1F;
	const float kSurfaceTension = 0.0004F;
	const float kLinearViscocity = 0.5F;
	const float kQuadraticViscocity = 1;
	const float kParticleRadius = 0.05F;
	/// <summary>
	/// Interaction radius: pairs farther apart than this add no density and are not listed as
	/// neighbours.
	/// </summary>
	const float kH = 0.3F;
	const int kFrameRate = 30;
	const int kSubSteps = 7;
	const int kMaxNeighbourCount = 64;
	/// <summary>
	/// Substep length is 1/(30*7) = 1/210 s, so the seven substeps in Step add up to one 1/30 s
	/// frame.
	/// </summary>
	const float kDt = 1.0F / (kFrameRate * kSubSteps);

	const float kDt2 = kDt * kDt;
	/// <summary>
	/// Scales the (1-r/h)^3 density and (1-r/h)^4 near-density sums; with kH = 0.3, kNorm is about
	/// 35.4 and kNearNorm about 53.1.
	/// </summary>
	const float kNorm = 10.0F / (kPi * kH * kH);
	const float kNearNorm = 15.0F / (kPi * kH * kH);

	/// <summary>
	/// Pairs closer than sqrt(kEpsilon2) are skipped so that r is never zero when relaxation
	/// divides by it.
	/// </summary>
	const float kEpsilon = 0.0000001F;
	const float kEpsilon2 = kEpsilon * kEpsilon;

	#endregion // Constants

	#region Privates


	/// <summary>
	/// Fixed pool; only the first mParticleCount entries are simulated, drawn or saved.
	/// </summary>
	Particle[] mParticles;
	Neighbours[] mNeighbours;
	/// <summary>
	/// Positions before integration, used after relaxation to derive each particle's velocity.
	/// </summary>
	Vector2[] mPrevPos;
	/// <summary>
	/// Buffered so that every particle relaxes against neighbours that have not moved yet in this
	/// pass.
	/// </summary>
	Vector2[] mRelaxedPos;
	int mParticleCount = 0;

	class Particle
	{
		public float mX, mY;
		public float mU, mV;
		public float mP;
		public float mNearP;
		public float mM;
		public float mDensity;
		public float mNearDensity;
	}

	/// <summary>
	/// Capped at kMaxNeighbourCount; pairs past the cap still add density but are not relaxed
	/// against.
	/// </summary>
	class Neighbours
	{
		public int count = 0;
		public Particle[] particles = new Particle[kMaxNeighbourCount];
		public float[] r = new float[kMaxNeighbourCount];
	}

	#endregion // Privates

    #region Public Vars

    public string mDir = "/SaveDir/";
	public Vector2 mLowerLeftBounds = new Vector2(0, 0);
	public Vector2 mUpperRightBounds = new Vector2(10, 10);
    /// <summary>
    /// Suffix for the bake file names; Init resets it to zero.
    /// </summary>
    int mBakeCount = 0;
	#endregion // Public Vars

	#region Public Functions



	/// <summary>
	/// Needs Init to have allocated the pool. Fills up to 500 free slots with random positions
	/// inside the bounds and mass 0.1, and leaves the other fields as they are (zero after Init).
	/// E.g. at 4800 particles the end index is min(5300, 5000) = 5000, so only 200 are added.
	/// </summary>
	public void AddParticles()
	{
		const int particlesToAdd = 500;
		int particleEnd = Math.Min(mParticleCount + particlesToAdd, kMaxParticleCount);

		for (int i = mParticleCount; i < particleEnd; i++)
		{
			Particle p = mParticles[i];
			p.mX = UnityEngine.Random.Range(mLowerLeftBounds.x, mUpperRightBounds.x);
			p.mY = UnityEngine.Random.Range(mLowerLeftBounds.y, mUpperRightBounds.y);
			p.mM = 0.1F;
		}
		mParticleCount = particleEnd;
	}

	/// <summary>
	/// Stores only the count and each particle's X and Y; this method does not step the simulation.
	/// </summary>
	public void BakeFrame()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();

        dic.Add("Count", mParticleCount.ToString());

        string strP = string.Empty;
        for (int i = 0; i < mParticleCount; ++i)
        {
            strP = i.ToString();
            Particle p = mParticles[i];

            dic.Add(strP + "X", p.mX.ToString());
            dic.Add(strP + "Y", p.mY.ToString());
        }

        string jsonString = NoFileJSON.JSONEncode(dic);

        File.WriteAllText("Assets" + mDir + "/Bake/Bake" + mBakeCount.ToString(), jsonString);
        mBakeCount++;

        Animation anim = GetComponent<Animation>();
        if (anim != null && (anim.clip != null))
        {
            // Moves the clip forward by one simulation frame (1/30 s) and samples it, so animated
            // objects match the next baked frame.
            anim[anim.clip.name].time += 1f/kFrameRate;
            anim.Play();
            anim.Sample();
        }
    }

	public void LoadInitialState()
	{
        // Init discards all particles and resets the bake counter before the saved state is read.
        Init();

        string jsonString = File.ReadAllText("Assets" + mDir + "InitialState");
        Hashtable hashTable = NoFileJSON.JSONDecode(jsonString) as Hashtable;

        Particle p;
        string strP = string.Empty;

        // Expects the keys written by SaveInitialState; a missing key makes ToString run on null
        // and throw. Density fields are not stored because UpdatePressure recomputes them before
        // they are used.
        mParticleCount = int.Parse(hashTable["Count"].ToString());
        for (int i = 0; i < mParticleCount; ++i)
        {
            strP = i.ToString();
            p = mParticles[i];

            p.mX = float.Parse(hashTable[strP + "X"].ToString());
            p.mY = float.Parse(hashTable[strP + "Y"].ToString());

            p.mU = float.Parse(hashTable[strP + "U"].ToString());
            p.mV = float.Parse(hashTable[strP + "V"].ToString());

            p.mP = float.Parse(hashTable[strP + "P"].ToString());
            p.mNearP = float.Parse(hashTable[strP + "NP"].ToString());

            p.mM = float.Parse(hashTable[strP + "M"].ToString());
        }
    }

	void OnDrawGizmos()
	{
        // Nothing is drawn before Init has allocated the pool.
        if (mParticles == null) { return; }

        Gizmos.color = Color.magenta;

		Color whiteCol = Color.white;
		Particle p;
		for (int i = 0; i < mParticleCount; ++i)
		{
			p = mParticles[i];

			Gizmos.color = whiteCol;
			Gizmos.DrawWireSphere(new Vector3(p.mX, p.mY, 0), kParticleRadius);
		}

	}

	/// <summary>
	/// Replaces every pool with fresh objects, empties the simulation and rewinds the attached clip
	/// to time 0.
	/// </summary>
	public void Init()
	{
		GC.Collect();

		mParticles = new Particle[kMaxParticleCount];
		mNeighbours = new Neighbours[kMaxParticleCount];
		mPrevPos = new Vector2[kMaxParticleCount];
		mRelaxedPos = new Vector2[kMaxParticleCount];

        mParticleCount = 0;
        mBakeCount = 0;

        for (int i = 0; i < mParticles.Length; i++)
        {
            mParticles[i] = new Particle();
        }

        for (int i = 0; i < mNeighbours.Length; i++)
        {
            mNeighbours[i] = new Neighbours();
        }

        Animation anim = GetComponent<Animation>();
        if (anim != null && (anim.clip != null))
        {
            anim[anim.clip.name].time = 0;
        }
    }

	public void SaveInitialState()
	{
        Dictionary<string, string> dic = new Dictionary<string, string>();

        dic.Add("Count", mParticleCount.ToString());

        string strP = string.Empty;
        for (int i = 0; i < mParticleCount; ++i)
        {
            // Keys are the particle index followed by a field suffix, e.g. particle 12's x is
            // stored under "12X".
            strP = i.ToString();
            Particle p = mParticles[i];

            dic.Add(strP + "X", p.mX.ToString());
            dic.Add(strP + "Y", p.mY.ToString());

            dic.Add(strP + "U", p.mU.ToString());
            dic.Add(strP + "V", p.mV.ToString());

            dic.Add(strP + "P", p.mP.ToString());
            dic.Add(strP + "NP", p.mNearP.ToString());

            dic.Add(strP + "M", p.mM.ToString());
        }

        string jsonString = NoFileJSON.JSONEncode(dic);

        File.WriteAllText("Assets" + mDir + "InitialState", jsonString);
    }

    public void Step()
	{
        // Does nothing before Init.
        if (mParticles == null) { return; }

		mIsUpdating = true;

        // The order matters: pressure needs the integrated positions, relaxation needs the
        // neighbour lists and pressures plus mPrevPos, and the boundary pass runs last so its
        // velocities override the derived ones.
        for (int i = 0; i < kSubSteps; i++)
		{
			UpdateForces();
			UpdatePosition();
			UpdatePressure();
			UpdateRelaxedPosition();
			UpdateBoundryCollisions();
		}

		mIsUpdating = false;
	}

	#endregion // Public Functions

	#region Private Functions

	/// <summary>
	/// Positions are not clamped; a particle past a bound gets a velocity back inside proportional
	/// to its overshoot, e.g. x = 10.2 with an upper bound of 10 gives u = 10 * (-0.2) = -2, which
	/// replaces its velocity on that axis.
	/// </summary>
	void UpdateBoundryCollisions()
	{
		Particle p;
		
		const float DampedReflectionCoefficient = 10;
		for (int i = 0; i < mParticleCount; ++i)
		{
			p = mParticles[i];
			if (p.mX > mUpperRightBounds.x)
				p.mU = DampedReflectionCoefficient * (mUpperRightBounds.x - p.mX);
			else if (p.mX < mLowerLeftBounds.x)
				p.mU = DampedReflectionCoefficient * (mLowerLeftBounds.x - p.mX);
			if (p.mY > mUpperRightBounds.y)
				p.mV = DampedReflectionCoefficient * (mUpperRightBounds.y - p.mY);
			else if (p.mY < mLowerLeftBounds.y)
				p.mV = DampedReflectionCoefficient * (mLowerLeftBounds.y - p.mY);
		}
	}

	void UpdateForces()
	{
		Particle p;
		for (int i = 0; i < mParticleCount; ++i)
		{
			p = mParticles[i];
			// Gravity removes 9.8/210, about 0.047, from the vertical velocity each substep.
			p.mV -= 9.8F * kDt;
		}
	}

	void UpdatePosition()
	{
		Particle p;
		for (int i = 0; i < mParticleCount; ++i)
		{
			p = mParticles[i];
			mPrevPos[i].x = p.mX;
			mPrevPos[i].y = p.mY;
			p.mX += kDt * p.mU;
			p.mY += kDt * p.mV;
		}
	}

	/// <summary>
	/// Compares every pair of particles, so the cost grows with the square of the count. Weights
	/// use a = 1 - r/kH; e.g. r = 0.15 gives a = 0.5 and a mass-0.1 neighbour adds 0.1 * 0.125 *
	/// 35.4, about 0.44, to the density. Pressure is negative below the rest target of mass * 82
	/// (8.2 for mass 0.1), which pulls particles together; near-pressure is never negative, so it
	/// only pushes apart.
	/// </summary>
	void UpdatePressure()
	{
		Particle p, q;

		float density = 0;
		float nearDensity = 0;

		for (int i = 0; i < mParticleCount; ++i)
		{
			p = mParticles[i];
			mNeighbours[i].count = 0;
			density = 0;
			nearDensity = 0;

			// loop over all other particles
			for (int j = 0; j < mParticleCount; ++j)
			{
				q = mParticles[j];
				if (q == p)
					continue;

				float rx = q.mX - p.mX;
				float ry = q.mY - p.mY;
				float r2 = rx * rx + ry * ry;
				if (r2 < kEpsilon2 || r2 > kH * kH)
					continue;

				float r = (float)Math.Sqrt(r2);
				float a = 1 - r / kH;
				density += q.mM * a * a * a * kNorm;
				nearDensity += q.mM * a * a * a * a * kNearNorm;

				if (mNeighbours[i].count < kMaxNeighbourCount)
				{
					mNeighbours[i].particles[mNeighbours[i].count] = q;
					mNeighbours[i].r[mNeighbours[i].count] = r;
					mNeighbours[i].count++;
				}
			}

			p.mDensity = density;
			p.mNearDensity = nearDensity;
			p.mP = kStiffness * (density - p.mM * kRestDensity);
			p.mNearP = kNearStiffness * nearDensity;
		}
	}

	/// <summary>
	/// The first pass only writes mRelaxedPos; the second moves the particles, so the result does
	/// not depend on particle order.
	/// </summary>
	void UpdateRelaxedPosition()
	{
		// update relaxed positions
		Particle p, q;
		float r, rx, ry, err;

		for (int i = 0; i < mParticleCount; ++i)
		{
			p = mParticles[i];
            float relX = p.mX;
            float relY = p.mY;

			for (int j = 0; j < mNeighbours[i].count; ++j)
			{
				q = mNeighbours[i].particles[j];
				r = mNeighbours[i].r[j];

				rx = q.mX - p.mX;
				ry = q.mY - p.mY;
				float a = 1 - r / kH;
				// Shared displacement for the pair from both particles' pressures; dividing rx and
				// ry by r makes it act along the unit direction, and a positive d moves p away
				// from q. Only p moves here, because q is moved in its own iteration.
				float d = kDt2 * ((p.mNearP + q.mNearP) * a * a * a * kNearNorm + (p.mP + q.mP) * a * a * kNorm) / 2;
                relX -= d * rx / (r * p.mM);
                relY -= d * ry / (r * p.mM);

				// surface tension
				if (p.mM == q.mM)
				{
					// Applies only between particles of equal mass and pulls p towards q; rx is
					// not normalised, so the pull also scales with the distance.
					relX += kSurfaceTension / p.mM * q.mM * a * a * kNorm * rx;
                    relY += kSurfaceTension / p.mM * q.mM * a * a * kNorm * ry;
				}

				// linear and quadratic viscosity
				float du = p.mU - q.mU;
				float dv = p.mV - q.mV;
				err = du * rx + dv * ry;
				// Applies only while p closes in on q (positive relative velocity along the
				// direction to q) and moves p back along that direction, damping the approach.
				if (err > 0)
				{
					err /= r;
					float b = 1 - r / kH;
					float I = 0.5F * kDt * b * (kLinearViscocity * err + kQuadraticViscocity * err * err);
                    relX -= I * rx * kDt;
                    relY -= I * ry * kDt;
				}
			}

            mRelaxedPos[i].x = relX;
            mRelaxedPos[i].y = relY;
		}

		for (int i = 0; i < mParticleCount; ++i)
		{
			p = mParticles[i];

            // move to relaxed position
            p.mX = mRelaxedPos[i].x;
            p.mY = mRelaxedPos[i].y;

			// derive new velocity
			p.mU = (p.mX - mPrevPos[i].x) / kDt;
			p.mV = (p.mY - mPrevPos[i].y) / kDt;
		}
	}

	#endregion // Private Functions
}
