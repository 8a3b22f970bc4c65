/*
 * Holds one bubble particle's state: position and scale, exposed as the IMeshParticle properties
 * over public fields, plus its motion, opacity, size-target and variation data.
 */
using UnityEngine;
using ScriptLib;

public struct ExampleBubbleShapeParticle : IMeshParticle
{
	public Vector3 _position;
	public float _scale;
	public Vector3 pulse;
	public Vector3 speed;
	public float opacity;
	public float opacity_fade;
	public byte alpha;
	public byte variation;
	public float scaleTarget;
	public Vector3 pos1;
	public Vector3 pos2;

	public Vector3 position {
		get { return _position;}
		set { _position = value; }
	}

	public float scale {
		get { return _scale;}
		set { _scale = value; }
	}
}
