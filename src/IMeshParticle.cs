using UnityEngine;

/// <summary>
/// A particle that ParticleMesh can draw: the centre and half-size of its quad.
/// </summary>
public interface IMeshParticle
{
	Vector3 position { get; set; }
	float scale { get; set; }
}
