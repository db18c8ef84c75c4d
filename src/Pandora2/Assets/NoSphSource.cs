/*
 * Emits and simulates a 2D particle fluid at run time inside a box centred on the object's
 * position. Init sets the box size, fills the fixed 500-slot pools and enables the component; each
 * Update then runs seven substeps of emission, gravity, integration, pressure with neighbour
 * lists, relaxation, velocity derivation and a push-back from the box. A grid of per-cell particle
 * chains is rebuilt twice per substep. Particles are added until the pool is full and are never
 * removed.
 */
using System;
using UnityEngine;

public class NoSphSource:MonoBehaviour
{
	private class Particle
	{
		public float mX, mY;
		public float mU, mV;
		public float mP;
		public float mNearP;
		public float mM;
		public float mDensity;
		public float mNearDensity;
		/// <summary>
		/// Links particles that share a grid cell into a chain whose head is stored in grid;
		/// UpdateGrid rebuilds the chains.
		/// </summary>
		public Particle mNextParticle;
	}
	
	struct Wall
	{
		public Wall(float inX, float inY, float inC)
		{
			mX = inX;
			mY = inY;
			mC = inC;
		}
		
		public float mX,mY,mC;
	};
	
	struct Rgba
	{
		public Rgba(float inR,float inG,float inB,float inA)
		{
			r = inR;
			g = inG;
			b = inB;
			a = inA;
		}

		
		public float r,g,b,a;
	};
	
	struct Material
	{
		public Material(Rgba inColor,float inMass,float inScale,float inBias)
		{
			colour= inColor;
			mass = inMass;
			scale = inScale;
			bias = inBias;
		}

		
		public Rgba colour;
		public float mass;
		public float scale;
		public float bias;
	};
	
	class Neighbours
	{
		public int count = 0;
		public Particle[] particles = new Particle[kMaxNeighbourCount];
		public float[] r = new float[kMaxNeighbourCount];
	}
	
	struct Emitter
	{
		public Emitter(Material inMat, Vector2 inPosition,Vector2 inDir, float inSize, float inSpeed, float inDelay)
		{
			material = inMat;
			position = inPosition;
			direction = inDir;
			size = inSize;
			speed = inSpeed;
			delay = inDelay;
			count = 1;
			
			// Normalises the direction; e.g. (4,1) has a length of about 4.12 and becomes about
			// (0.970, 0.243).
			float len = Mathf.Sqrt(direction.x * direction.x + direction.y * direction.y);
			
			direction.x /= len;
			direction.y /= len;
		}
		
		public Material material;
		public Vector2 position;
		public Vector2 direction;
		public float size;
		public float speed;
		public float delay;
		/// <summary>
		/// Running total of emitted particles, starting at 1; an emitter whose total reaches
		/// kParticleCount is skipped.
		/// </summary>
		public int count;
	};

	const float kViewWidth = 5;
	const float kViewHeight = 5;
	const float kPi = (float) Math.PI;
	
	// add/simulation parameters:
	const int kParticleCount = 500;
	const float kRestDensity =  82;
	const float kStiffness = 0.08F;
	const float kNearStiffness = 0.1F;
	const float kSurfaceTension = 0.0004F;
	const float kLinearViscocity = 0.5F;
	const float kQuadraticViscocity = 1;
	const float kParticleRadius = 0.05F; 
	const float kH = 0.3F;
	const int kFrameRate = 30;
	const int kSubSteps = 7;
	/// <summary>
	/// Substep length is 1/210 s, so seven substeps per Update advance 1/30 s of simulated time
	/// whatever the real frame time is.
	/// </summary>
	const float kDt = 1.0F / (kFrameRate * kSubSteps);
	const float kDt2 = kDt * kDt;
	const float kNorm = 10.0F / (kPi * kH*kH);
	const float kNearNorm = 15.0F / (kPi * kH*kH);

	const float kEpsilon = 0.0000001F;
	const float kEpsilon2 = kEpsilon * kEpsilon;
	
	// grid parameters
	const int kMaxNeighbourCount = 64;
	int mParticleCount = 0;
	const int kWallCount = 4;
	
	const float kCellSize = 0.3f;   	// grid cell size = smoothing radius
	/// <summary>
	/// 16.666666 cells of 0.3 cover about 5 units. kGridCellCount truncates 277.77 to 277, while
	/// indices use a row width of 16.
	/// </summary>
	const float kGridWidth = 16.666666F;	// width/height in cells
	const float kGridHeight = 16.666666F;
	const int kGridCellCount = (int) (kGridWidth * kGridHeight);
	
	// state:
	private bool mIsInitialized = false;
	private float mSimulationHeight;
	private float mSimulationWidth;
	private Transform mTransform;
	/// <summary>
	/// Pools have fixed size; Init must fill particles and neighbours before Update uses them.
	/// </summary>
	private Particle[] particles = new Particle[kParticleCount];
	private Neighbours[] neighbours = new Neighbours[kParticleCount];
	private Vector2[] prevPos = new Vector2[kParticleCount];
	private Vector2[] relaxedPos = new Vector2[kParticleCount];
	private Particle[] grid = new Particle[kGridCellCount];
	/// <summary>
	/// Two entries per particle: its clamped cell x, then its cell y.
	/// </summary>
	private float[] gridCoords = new float[kParticleCount * 2];
	
	// emitters:
	private const int kEmitterCount = 1;
	/// <summary>
	/// A single emitter at the origin aimed along (4,1), 0.2 wide, with speed 5, no delay and
	/// particle mass 1.
	/// </summary>
	private Emitter[] emitters = new Emitter[kEmitterCount]
	{
		new Emitter(new Material(new Rgba(0.6F,0.7F,0.9F,1), 1, 0.08F, 0.9F), new Vector2(0,0), new Vector2(4F,1),0.2f,5,0)
	};
	// functions
	
	void ApplyGravity()
	{
		Particle p;
		// Gravity removes 9.8/210, about 0.047, from the vertical velocity each substep.
		for (int i =0 ;i < mParticleCount;++i)
		{
			p = particles[i];
			p.mV -= 9.8F * kDt;
		}
	}
	
	/// <summary>
	/// Same all-pairs density pass as the editor simulation; with mass 1 the rest target is 82, so
	/// a density of 90 gives pressure 0.08 * (90 - 82) = 0.64.
	/// </summary>
	void CalculatePressure()
	{
		for (int i =0 ;i < mParticleCount;++i)
		{
			Particle p = particles[i];
			neighbours[i].count = 0;
			
			float density = 0;
			float nearDensity = 0;

			// loop over all other particles
			for (int j = 0; j < mParticleCount; ++j)
			{
				Particle q = particles[j];
				if (q == p)
					continue;
				
				float rx = q.mX - p.mX;
				float ry = q.mY - p.mY;
				float r2 = rx * rx + ry * ry;
				if (r2 < kEpsilon2 || r2 > kH * kH)
					continue;
				
				float r = (float) Math.Sqrt(r2);
				float a = 1 - r / kH;
				density += q.mM * a * a * a * kNorm;
				nearDensity += q.mM * a * a * a * a * kNearNorm;
				
				if (neighbours[i].count < kMaxNeighbourCount)
				{
					neighbours[i].particles[neighbours[i].count] = q;
					neighbours[i].r[neighbours[i].count] = r;
					++(neighbours[i].count);
				}
			}
			
			p.mDensity = density;
			p.mNearDensity = nearDensity;
			p.mP = kStiffness * (density - p.mM * kRestDensity);
			p.mNearP = kNearStiffness * nearDensity;
		}
	}
	
	/// <summary>
	/// Writes relaxedPos only; MoveToRelaxedPositions applies it afterwards, so every particle
	/// relaxes against unmoved neighbours.
	/// </summary>
	void CalculateRelaxedPositions()
	{
		// update relaxed positions
		for (int i = 0; i < mParticleCount; ++i)
		{
			Particle p = particles[i];
			float relX = p.mX;
			float relY = p.mY;
			
			for (int j = 0; j < neighbours[i].count;++j)
			{
				Particle q = neighbours[i].particles[j];
				float r = neighbours[i].r[j];
				
				float rx = q.mX - p.mX;
				float ry = q.mY - p.mY;
				float a = 1 - r / kH;
				float d = kDt2 * ((p.mNearP + q.mNearP) * a * a * a * kNearNorm + (p.mP + q.mP) * a * a * kNorm) / 2;
				relX -= d * rx / (r * p.mM);
				relY -= d * ry / (r * p.mM);
				
				// surface tension
				if (p.mM == q.mM)
				{
					relX += kSurfaceTension / p.mM * q.mM * a * a * kNorm * rx;
					relY += kSurfaceTension / p.mM * q.mM * a * a * kNorm * ry;
				}
				
				// linear and quadratic viscosity
				float du = p.mU - q.mU;
				float dv = p.mV - q.mV;
				float err = du * rx + dv * ry;
				if (err > 0)
				{
					err /= r;
					float b = 1 - r / kH;
					float I = 0.5F * kDt * b * (kLinearViscocity * err + kQuadraticViscocity * err * err);
					relX -= I * rx * kDt;
					relY -= I * ry * kDt;
				}
			}
			
			relaxedPos[i].x = relX;
			relaxedPos[i].y = relY;
		}
	}
	
	/// <summary>
	/// Once past its delay, an emitter adds n + 1 particles each substep in a row across its
	/// direction, with n = (int)(size / 0.1). Size 0.2 gives n = 2 and offsets -0.1, 0 and 0.1;
	/// three per substep is 21 per Update, so the 500-slot pool fills in about 24 frames.
	/// </summary>
	void EmitParticles()
	{
		if(mParticleCount == kParticleCount)
			return;
		
		int delayDirection = 1;
		for (int i =0;i < kEmitterCount;++i)
		{
			// Taken by ref so that changes to the delay and count stay in the array instead of in
			// a copy of the struct.
			ref Emitter e = ref emitters[i];
			if(e.count >= kParticleCount)
				continue;
			// The delay drops by one substep each call; once it is at or below zero the emitter
			// fires on every substep.
			e.delay -= kDt * delayDirection;
			if(e.delay > 0)
				continue;
			int n = (int) (e.size / 0.1F);
			for (int j = 0; j <= n;++j)
			{
				// A full pool ends emission part-way through a row and skips any later emitters.
				if(mParticleCount >= kParticleCount)
				{
					return;
				}
				
				Particle p = particles[mParticleCount];
				mParticleCount++;
				e.count++;
				float r = j / (float) n - 0.5f;
				r *= e.size;
				p.mX = e.position.x - r * e.direction.y;
				p.mY = e.position.y + r * e.direction.x;
				// Each velocity component gets its own random factor between 0.9 and 1.1.
				p.mU = e.speed * e.direction.x * UnityEngine.Random.Range(0.9f,1.1f);
				p.mV = e.speed * e.direction.y * UnityEngine.Random.Range(0.9f,1.1f);
				p.mM = e.material.mass;
			}
		}
		delayDirection = 0;
	}
	
	/// <summary>
	/// Update does nothing until this runs. The width and height set the box that is centred on the
	/// transform and used for collisions and gizmos.
	/// </summary>
	public void Init(float inSimulationWidth,float inSimulationHeight)
	{
		this.mIsInitialized = true;
		this.mSimulationWidth = inSimulationWidth;
		this.mSimulationHeight = inSimulationHeight;

		for (int i = 0; i < particles.Length; i++)
		{
			particles[i] = new Particle();
		}

		for (int i = 0; i < neighbours.Length; i++)
		{
			neighbours[i] = new Neighbours();
		}
		UpdateGrid();
		this.enabled = true;
	}
	
	void MoveToRelaxedPositions()
	{
		// move to relaxed positions
		Particle p;
		// The new velocity is the whole substep displacement, including corrections from
		// relaxation.
		for (int i = 0; i < mParticleCount; ++i)
		{
			p = particles[i];
			p.mX = relaxedPos[i].x;
			p.mY = relaxedPos[i].y;
			
			// derive new velocity
			p.mU = (p.mX - prevPos[i].x) / kDt;
			p.mV = (p.mY - prevPos[i].y) / kDt;
		}
	}
	
	void OnDrawGizmos()
	{
		// Draws only in play mode.
		if(!Application.isPlaying)
		{
			return;
		}
		Gizmos.color = Color.magenta;
		
		Gizmos.DrawWireCube(transform.position,new Vector3(mSimulationWidth,mSimulationHeight,0));

		Color whiteCol = Color.white;
		Particle p;
		for (int i = 0; i < mParticleCount; ++i)
		{
			p = particles[i];

			Gizmos.color = whiteCol;
			Gizmos.DrawWireSphere(new Vector3(p.mX,p.mY,0),kParticleRadius);
		}
	
	}
	
	void ResolveBoundryCollisions()
	{
		Particle p;

		Vector3 pos = transform.position;
		// The bounds are rebuilt from the transform each call, so moving the object moves the box;
		// e.g. position (0,0) with width 5 gives x from -2.5 to 2.5. A particle 0.1 past an edge
		// gets a velocity of 1 back inside on that axis, replacing its previous velocity.
		float h = mSimulationHeight * 0.5f;
		float w = mSimulationWidth * 0.5f;

		float maxX = pos.x + w;		
		float minX = pos.x - w ;
		float maxY = pos.y + h;
		float minY = pos.y - h;

		const float DampedReflectionCoefficient = 10;
		for (int i = 0; i < mParticleCount; ++i)
		{
			p = particles[i];
			if (p.mX > maxX)
				p.mU = DampedReflectionCoefficient * (maxX - p.mX);
			else if (p.mX < minX)
				p.mU = DampedReflectionCoefficient * (minX - p.mX);
			if (p.mY > maxY)
				p.mV = DampedReflectionCoefficient * (maxY - p.mY);
			else if (p.mY < minY)
				p.mV = DampedReflectionCoefficient * (minY - p.mY);
		}
	}
	
	void Update()
	{
		if(mIsInitialized == false) {return;} 
		// substepping:
		for (int step = 0; step < kSubSteps; ++step)
		{
			// Emission comes first, so new particles get gravity and integration in the same
			// substep.
			EmitParticles();
			ApplyGravity();
			UpdatePosition();
			UpdateGrid();
			
			CalculatePressure();
			CalculateRelaxedPositions();
			
			MoveToRelaxedPositions();
			
			UpdateGrid();
			ResolveBoundryCollisions();

		}
	}
	
	/// <summary>
	/// Clears every cell head, then pushes each particle onto the front of its cell's chain, so
	/// each chain lists its particles in reverse index order.
	/// </summary>
	void UpdateGrid()
	{
		// clear grid
		for (int i =0;i < kGridCellCount;++i)
		{
			grid[i] = null;
		}
		Particle p;
		for (int i =0; i < mParticleCount;++i)
		{
			p = particles[i];
			// Cells come from world x and y divided by the cell size, not from positions relative
			// to the box. Indices are clamped to 1..14, so the border cells stay empty; e.g. x =
			// -0.4 gives (int)(-1.33) = -1, which is clamped to 1.
			int xi = (int)(p.mX / kCellSize);
			int yi = (int)(p.mY / kCellSize);
			
			// clamp
			if(xi < 1)
				xi = 1;
			else if(xi > kGridWidth - 2)
				xi = (int) kGridWidth - 2;
			
			if(yi < 1)
				yi = 1;
			else if(yi > kGridHeight - 2)
				yi = (int)kGridHeight - 2;
			
			p.mNextParticle = grid[xi + yi * (int)kGridWidth];
			grid[xi + yi * (int)kGridWidth] = p;
			gridCoords[i * 2] = xi;
			gridCoords[i * 2 + 1] = yi;
		}
	}
	
	void UpdatePosition()
	{
		Particle p;
		for (int i = 0; i < mParticleCount; ++i)
		{
			p = particles[i];
			// Saves the position first so that MoveToRelaxedPositions can derive the velocity,
			// then takes an explicit Euler step.
			prevPos[i].x = p.mX;
			prevPos[i].y = p.mY;
			p.mX += kDt * p.mU;
			p.mY += kDt * p.mV;
		}
	}
}
