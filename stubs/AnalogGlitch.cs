// Stand-in for the Kino AnalogGlitch camera effect: it only keeps the four strengths that the
// scripts set; nothing is rendered.
using UnityEngine;

namespace Kino
{
	public class AnalogGlitch : MonoBehaviour
	{
		public float scanLineJitter;
		public float verticalJump;
		public float horizontalShake;
		public float colorDrift;
	}
}
