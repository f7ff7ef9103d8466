using UnityEngine;

// Alternates between true and false every Period seconds
public class TimedAlternator : MonoBehaviour
{
	public float Period = 0.5f;

	public bool State()
	{
		return (int)(Time.time / Period) % 2 == 0;
	}
}
