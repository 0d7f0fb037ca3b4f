// Stand-in for UnityEngine.ParticleSystem (engine stand-in): holds its settings and a list of live particles,
// brought up to date with game time whenever it is looked at: while playing (and emitting) it emits at its
// rate, particles age and move, and die at the end of their lifetime. Nothing is drawn.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float angularVelocity { get; set; }
			public Vector3 angularVelocity3D { get; set; }
			public Vector3 axisOfRotation { get; set; }
			public uint randomSeed { get; set; }
			public float rotation { get; set; }
			public Vector3 rotation3D { get; set; }
			public Color32 startColor { get; set; }
			public float startLifetime { get; set; }
			public float startSize { get; set; }

			/// <summary>The seconds left to live.</summary>
			public float lifetime { get; set; }
		}

		/// <summary>Values that override the system's start values for particles made by Emit.</summary>
		public struct EmitParams
		{
			private Vector3? m_Position, m_Velocity, m_AngularVelocity3D, m_AxisOfRotation, m_Rotation3D;
			private float? m_AngularVelocity, m_Rotation, m_StartLifetime, m_StartSize;
			private uint? m_RandomSeed;
			private Color32? m_StartColor;

			public Vector3 position { get { return m_Position ?? Vector3.zero; } set { m_Position = value; } }
			public Vector3 velocity { get { return m_Velocity ?? Vector3.zero; } set { m_Velocity = value; } }
			public float angularVelocity { get { return m_AngularVelocity ?? 0f; } set { m_AngularVelocity = value; } }
			public Vector3 angularVelocity3D { get { return m_AngularVelocity3D ?? Vector3.zero; } set { m_AngularVelocity3D = value; } }
			public Vector3 axisOfRotation { get { return m_AxisOfRotation ?? Vector3.zero; } set { m_AxisOfRotation = value; } }
			public uint randomSeed { get { return m_RandomSeed ?? 0u; } set { m_RandomSeed = value; } }
			public float rotation { get { return m_Rotation ?? 0f; } set { m_Rotation = value; } }
			public Vector3 rotation3D { get { return m_Rotation3D ?? Vector3.zero; } set { m_Rotation3D = value; } }
			public Color32 startColor { get { return m_StartColor ?? new Color32(255, 255, 255, 255); } set { m_StartColor = value; } }
			public float startLifetime { get { return m_StartLifetime ?? 0f; } set { m_StartLifetime = value; } }
			public float startSize { get { return m_StartSize ?? 0f; } set { m_StartSize = value; } }

			internal Particle Apply(Particle p)
			{
				if (m_Position.HasValue) p.position = m_Position.Value;
				if (m_Velocity.HasValue) p.velocity = m_Velocity.Value;
				if (m_AngularVelocity.HasValue) p.angularVelocity = m_AngularVelocity.Value;
				if (m_AngularVelocity3D.HasValue) p.angularVelocity3D = m_AngularVelocity3D.Value;
				if (m_AxisOfRotation.HasValue) p.axisOfRotation = m_AxisOfRotation.Value;
				if (m_RandomSeed.HasValue) p.randomSeed = m_RandomSeed.Value;
				if (m_Rotation.HasValue) p.rotation = m_Rotation.Value;
				if (m_Rotation3D.HasValue) p.rotation3D = m_Rotation3D.Value;
				if (m_StartColor.HasValue) p.startColor = m_StartColor.Value;
				if (m_StartSize.HasValue) p.startSize = m_StartSize.Value;
				if (m_StartLifetime.HasValue)
				{
					p.startLifetime = m_StartLifetime.Value;
					p.lifetime = m_StartLifetime.Value;
				}
				return p;
			}
		}

		/// <summary>A value given as a constant.</summary>
		public struct MinMaxCurve
		{
			public MinMaxCurve(float constant)
			{
				mode = ParticleSystemCurveMode.Constant;
				constantMin = constant;
				constantMax = constant;
			}

			public ParticleSystemCurveMode mode { get; set; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
		}

		/// <summary>A handle onto the system's emission settings: writing through a copy changes the system.</summary>
		public struct EmissionModule
		{
			private readonly ParticleSystem m_System;

			internal EmissionModule(ParticleSystem system)
			{
				m_System = system;
			}

			public bool enabled
			{
				get { return m_System.m_EmissionEnabled; }
				set
				{
					m_System.Simulate();
					m_System.m_EmissionEnabled = value;
				}
			}

			public MinMaxCurve rate
			{
				get { return new MinMaxCurve(m_System.m_Rate); }
				set
				{
					m_System.Simulate();
					m_System.m_Rate = value.constantMax;
				}
			}
		}

		private sealed class RunState
		{
			public readonly List<Particle> Particles = new List<Particle>();
			public bool Playing;
			public bool Started;
			public float PlayStart;
			public float LastSimulated;
			public float EmitCarry;
		}

		// Live particles and play state sit beside the component, so a clone starts with its own.
		private static readonly ConditionalWeakTable<ParticleSystem, RunState> s_Runs = new ConditionalWeakTable<ParticleSystem, RunState>();

		// Particle seeds come from their own counter, so emitting does not move the game's Random sequence.
		private static uint s_NextSeed;

		[SerializeField] private float m_Duration = 5f;
		[SerializeField] private bool m_Looping = true;
		[SerializeField] private bool m_PlayOnAwake = true;
		[SerializeField] private float m_StartLifetime = 5f;
		[SerializeField] private float m_StartSize = 1f;
		[SerializeField] private float m_StartRotation;
		[SerializeField] private Color m_StartColor = Color.white;
		[SerializeField] private int m_MaxNumParticles = 1000;
		[SerializeField] private ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;
		[SerializeField] internal bool m_EmissionEnabled = true;
		[SerializeField] internal float m_Rate = 10f;

		/// <summary>The run state, created on first use; a system set to play on awake counts as playing from then.</summary>
		private RunState Run
		{
			get
			{
				RunState run;
				if (!s_Runs.TryGetValue(this, out run))
				{
					run = new RunState();
					run.LastSimulated = Time.time;
					s_Runs.Add(this, run);
					if (m_PlayOnAwake && gameObject != null && gameObject.activeInHierarchy)
					{
						run.Playing = true;
						run.PlayStart = Time.time;
					}
				}
				return run;
			}
		}

		public float duration { get { return m_Duration; } }

		public bool loop
		{
			get { return m_Looping; }
			set { m_Looping = value; }
		}

		public float startLifetime
		{
			get { return m_StartLifetime; }
			set { m_StartLifetime = value; }
		}

		public float startSize
		{
			get { return m_StartSize; }
			set { m_StartSize = value; }
		}

		public float startRotation
		{
			get { return m_StartRotation; }
			set { m_StartRotation = value; }
		}

		public Color startColor
		{
			get { return m_StartColor; }
			set { m_StartColor = value; }
		}

		public int maxParticles
		{
			get { return m_MaxNumParticles; }
			set { m_MaxNumParticles = value; }
		}

		public ParticleSystemSimulationSpace simulationSpace
		{
			get { return m_SimulationSpace; }
			set { m_SimulationSpace = value; }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		/// <summary>Playing until stopped, or (when it does not loop) until its duration has passed.</summary>
		public bool isPlaying
		{
			get
			{
				Simulate();
				return Run.Playing;
			}
		}

		public int particleCount
		{
			get
			{
				Simulate();
				return Run.Particles.Count;
			}
		}

		/// <summary>Brings the particles up to the current game time.</summary>
		private void Simulate()
		{
			RunState run = Run;
			float now = Time.time;
			float dt = now - run.LastSimulated;
			run.LastSimulated = now;
			if (dt < 0f)
				dt = 0f;
			List<Particle> particles = run.Particles;
			for (int i = particles.Count - 1; i >= 0; i--)
			{
				Particle p = particles[i];
				p.lifetime -= dt;
				if (p.lifetime <= 0f)
				{
					particles.RemoveAt(i);
					continue;
				}
				p.position += p.velocity * dt;
				p.rotation += p.angularVelocity * dt;
				particles[i] = p;
			}
			if (!run.Playing)
				return;
			float emitUntil = now;
			if (!m_Looping && run.PlayStart + m_Duration <= now)
			{
				emitUntil = run.PlayStart + m_Duration;
				run.Playing = false;
			}
			if (m_EmissionEnabled && m_Rate > 0f)
			{
				float span = System.Math.Max(0f, emitUntil - (now - dt));
				run.EmitCarry += span * m_Rate;
				int count = (int)run.EmitCarry;
				run.EmitCarry -= count;
				AddParticles(count, null);
			}
		}

		private void AddParticles(int count, EmitParams? emitParams)
		{
			List<Particle> particles = Run.Particles;
			Vector3 origin = m_SimulationSpace == ParticleSystemSimulationSpace.World && transform != null ? transform.position : Vector3.zero;
			for (int i = 0; i < count && particles.Count < m_MaxNumParticles; i++)
			{
				Particle p = new Particle();
				p.position = origin;
				p.startLifetime = m_StartLifetime;
				p.lifetime = m_StartLifetime;
				p.startSize = m_StartSize;
				p.startColor = m_StartColor;
				p.rotation = m_StartRotation;
				p.randomSeed = ++s_NextSeed;
				if (emitParams.HasValue)
					p = emitParams.Value.Apply(p);
				particles.Add(p);
			}
		}

		private IEnumerable<ParticleSystem> WithChildren(bool withChildren)
		{
			if (!withChildren || gameObject == null)
				return new ParticleSystem[] { this };
			return gameObject.GetComponentsInChildren<ParticleSystem>(true);
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in WithChildren(withChildren))
			{
				ps.Simulate();
				RunState run = ps.Run;
				if (!run.Playing)
				{
					run.Playing = true;
					run.PlayStart = Time.time;
					run.EmitCarry = 0f;
				}
			}
		}

		/// <summary>Stops emitting; the particles alive live out their lifetime.</summary>
		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in WithChildren(withChildren))
			{
				ps.Simulate();
				ps.Run.Playing = false;
			}
		}

		/// <summary>True while playing or while any particle lives (here or, withChildren, in a child system).</summary>
		public bool IsAlive()
		{
			return IsAlive(true);
		}

		public bool IsAlive(bool withChildren)
		{
			foreach (ParticleSystem ps in WithChildren(withChildren))
			{
				if (ps.isPlaying || ps.particleCount > 0)
					return true;
			}
			return false;
		}

		/// <summary>Adds particles with the start values, up to the maximum.</summary>
		public void Emit(int count)
		{
			Simulate();
			AddParticles(count, null);
		}

		public void Emit(EmitParams emitParams, int count)
		{
			Simulate();
			AddParticles(count, emitParams);
		}

		/// <summary>Copies the live particles into the array; returns how many were copied.</summary>
		public int GetParticles(Particle[] particles)
		{
			Simulate();
			List<Particle> live = Run.Particles;
			int count = System.Math.Min(live.Count, particles.Length);
			live.CopyTo(0, particles, 0, count);
			return count;
		}

		/// <summary>Replaces the live particles with the first size entries; any with no lifetime left die.</summary>
		public void SetParticles(Particle[] particles, int size)
		{
			Simulate();
			List<Particle> live = Run.Particles;
			live.Clear();
			for (int i = 0; i < size && i < particles.Length; i++)
			{
				if (particles[i].lifetime > 0f)
					live.Add(particles[i]);
			}
		}
	}
}
