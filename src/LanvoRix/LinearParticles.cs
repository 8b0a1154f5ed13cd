/*
 * Moves instances of the given prefabs in straight lines across an area given by bounds in this
 * object's local space. Start scatters initialParticleCount particles at random spots inside it.
 * Update advances each particle by its velocity and tests its sprite bounds, or its bare position,
 * against the area in world space. A particle that leaves is destroyed under Delayed, which also
 * spawns new ones on a random timer, or re-randomized under Reuse. In both cases a fresh particle
 * is stepped back by MoveParticleToStart so it enters from the area's edge.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LanvoRix {
	// this is a cheap-o component that you can use to display linearly moving particles,
	// like doves or snow.  It lets you create particles that linearly move.

	public class LinearParticles : MonoBehaviour {
		/// <summary>
		/// Created in Start and left wherever they land in the area, not moved to an edge.
		/// </summary>
		public int								initialParticleCount;
		/// <summary>
		/// Seconds between Delayed spawns, picked anew after each spawn.
		/// </summary>
		public float								minDelay							= 1;
		public float								maxDelay							= 1;
		/// <summary>
		/// Local-space area; a zero size puts every randomized particle at its center.
		/// </summary>
		public Bounds								bounds								= new Bounds(Vector3.zero, Vector3.zero);
		public GameObject[]							prefabs;
		public PrefabChoice							prefabChoice;
		public float								minScale							= 1;
		public float								maxScale							= 1;
		/// <summary>
		/// Only the heading counts, since it is normalized before speed is applied.
		/// </summary>
		public Vector2								direction							= new Vector2(1, 0);
		public float								minSpeed							= 1;
		public float								maxSpeed							= 1;
		public SpawnMethod							spawnMethod;
		/// <summary>
		/// Total spread in degrees, so 30 turns each velocity by up to 15 either way.
		/// </summary>
		public float								angleVariation;

		/// <summary>
		/// Holds every particle made by CreateParticle until Update destroys it.
		/// </summary>
		List<Particle>								particles							= new List<Particle>();
		/// <summary>
		/// Advances only under Cycle.
		/// </summary>
		int											nextPrefabIndex;
		float										nextSpawnTime;

		void Start() {
			for (int i = 0; i < initialParticleCount; i++) {
				var particle = CreateParticle();
				if (particle != null)
					RandomizeParticle(particle);
			}
			SetNextSpawnTime();
		}

		void Update() {
			if (spawnMethod == SpawnMethod.Delayed) {
				// At most one a frame, since the next time counts from now; a delay of zero or
				// less then spawns one each frame.
				if (Time.time >= nextSpawnTime) {
					var particle = CreateParticle();
					if (particle != null) {
						RandomizeParticle(particle);
						MoveParticleToStart(particle);
					}
					// Runs even when no particle was made, so an empty prefabs array still waits
					// out the delay.
					SetNextSpawnTime();
				}
			}
			// The area's corners in world space, so scale counts and a turned or flipped transform
			// still gives positive extents.
			var worldBounds = new Bounds(transform.TransformPoint(this.bounds.min), Vector3.zero);
			worldBounds.Encapsulate(transform.TransformPoint(this.bounds.max));
			// Removal waits until after the loop, because changing a List during foreach throws.
			List<Particle> destroyParticles = null;
			foreach (var particle in particles) {
				if (particle == null)
					continue;

				var localPosition = particle.gameObject.transform.localPosition;
				localPosition.x += particle.velocity.x * Time.deltaTime;
				localPosition.y += particle.velocity.y * Time.deltaTime;
				particle.gameObject.transform.localPosition = localPosition;

				// Without a SpriteRenderer the particle counts as a zero-size box at its world
				// position.
				var bounds = new Bounds();
				if (particle.spriteRenderer == null) {
					bounds.center = particle.gameObject.transform.position;
					bounds.extents = Vector3.zero;
				}
				else
					bounds = particle.spriteRenderer.bounds;
				
				// A particle counts as gone only once it lies wholly outside the area.
				if (!worldBounds.Intersects(bounds)) {
					if (spawnMethod == SpawnMethod.Delayed) {
						if (destroyParticles == null)
							destroyParticles = new List<Particle>();
						destroyParticles.Add(particle);
						} else if (spawnMethod == SpawnMethod.Reuse) {
							RandomizeParticle(particle);
							MoveParticleToStart(particle);
						} else {
							// Reached for any value other than the two enum members.
							throw new System.InvalidOperationException("Invalid spawn method");
						}
					}
				}
			if (destroyParticles != null) {
				foreach (var particle in destroyParticles) {
					particles.Remove(particle);
					Destroy(particle.gameObject);
				}
			}
		}

		/// <summary>
		/// Returns null when prefabs is empty or the chosen entry is null; callers then skip it.
		/// </summary>
		Particle CreateParticle() {
			Particle result = null;
			if (prefabs != null && prefabs.Length > 0) {
				GameObject prefab = null;
				if (prefabChoice == PrefabChoice.Random)
					prefab = prefabs[Random.Range(0, prefabs.Length)];
				else if (prefabChoice == PrefabChoice.Cycle) {
					prefab = prefabs[nextPrefabIndex];
					// With three prefabs the index runs 0, 1, 2, 0.
					nextPrefabIndex = (nextPrefabIndex + 1) % prefabs.Length;
				}
				if (prefab != null) {
					var newObject = Instantiate<GameObject>(prefab);
					newObject.transform.parent = transform;
					result = new Particle();
					result.gameObject = newObject;
					result.spriteRenderer = newObject.GetComponent<SpriteRenderer>();
					particles.Add(result);
				}
			}
			return result;
		}

		void RandomizeParticle(Particle particle) {
			// Picks a uniform point in the local area, e.g. center zero and size (10, 4, 0) gives
			// x in [-5, 5] and y in [-2, 2].
			var position = bounds.center;
			position.x += (Random.value - 0.5f) * bounds.size.x;
			position.y += (Random.value - 0.5f) * bounds.size.y;
			position.z += (Random.value - 0.5f) * bounds.size.z;
			particle.gameObject.transform.localPosition = position;
			var initialScale = Random.Range(minScale, maxScale);
			// Z scale stays 1, so only x and y are scaled.
			particle.gameObject.transform.localScale = new Vector3(initialScale, initialScale, 1);
			particle.velocity = direction.normalized * Random.Range(minSpeed, maxSpeed);
			if (angleVariation != 0) {
				var velocity = new Vector3(particle.velocity.x, particle.velocity.y, 0);
				var randomDegrees = angleVariation * (Random.value - 0.5f);
				var rotationAmount = Quaternion.AngleAxis(randomDegrees, new Vector3(0, 0, 1));
				velocity = rotationAmount * velocity;
				particle.velocity = new Vector2(velocity.x, velocity.y);
			}
		}

		void MoveParticleToStart(Particle particle) {
			var worldBounds = new Bounds(transform.TransformPoint(this.bounds.min), Vector3.zero);
			worldBounds.Encapsulate(transform.TransformPoint(this.bounds.max));
			var bounds = new Bounds();
			if (particle.spriteRenderer == null) {
				bounds.center = particle.gameObject.transform.position;
				bounds.extents = Vector3.zero;
			}
			else
				bounds = particle.spriteRenderer.bounds;
			// A particle wholly outside has no overlap to step back from, so it stays put.
			if (!worldBounds.Intersects(bounds))
				return;
			var velocityNormalized = -particle.velocity.normalized;
			var intersectionBounds = bounds;
			var low = 0.0f;
			// First step is the mean of the half sizes, e.g. extents 4 and 2 give 3.
			var high = (worldBounds.extents.x + worldBounds.extents.y) * 0.5f;
			intersectionBounds.center = new Vector3(bounds.center.x + velocityNormalized.x * high, bounds.center.y + velocityNormalized.y * high, bounds.center.z);
			// Doubles the step against the velocity until a copy of the particle's box clears the
			// area; low keeps the last distance that still overlapped.
			while (worldBounds.Intersects(intersectionBounds)) {
				low = high;
				high *= 2;
				intersectionBounds.center = new Vector3(bounds.center.x + velocityNormalized.x * high, bounds.center.y + velocityNormalized.y * high, bounds.center.z);
			}
			// Bisects until the gap is one pixel or less, e.g. 100 pixels per unit gives 0.01
			// units.
			var pixel = 1.0f / IsometricIsland.Current(this).pixelsPerUnit;
			while (high - low > pixel) {
				var mid = (low + high) * 0.5f;
				intersectionBounds.center = new Vector3(bounds.center.x + velocityNormalized.x * mid, bounds.center.y + velocityNormalized.y * mid, bounds.center.z);
				if (worldBounds.Intersects(intersectionBounds))
					low = mid;
				else
					high = mid;
			}
			// Moves by low, the farthest tested distance still touching the area, so the particle
			// appears at the trailing edge and crosses the area.
			var position = particle.gameObject.transform.localPosition;
			position.x += velocityNormalized.x * low;
			position.y += velocityNormalized.y * low;
			particle.gameObject.transform.localPosition = position;
		}

		void SetNextSpawnTime() {
			nextSpawnTime = Time.time + Random.Range(minDelay, maxDelay);
		}

		public enum PrefabChoice {
			Random,
			Cycle
		};

		public enum SpawnMethod {
			Delayed,
			Reuse
		};

		class Particle {
			public GameObject gameObject;
			public SpriteRenderer spriteRenderer;
			public Vector2 velocity;
		}

	}

}
