using UnityEngine;

// A value going linearly from StartValue to EndValue over Duration seconds,
// from the scene's start and again from each StartAt
public class TimedLinearIncrementer : MonoBehaviour
{
	public float StartValue = 1;
	public float EndValue;
	public float Duration = 1;

	private float startTime;

	void Start()
	{
		StartAt(Time.time);
	}

	public void StartAt(float time)
	{
		startTime = time;
	}

	// With resetLoop, a run that is over starts again
	public float State(bool resetLoop = false)
	{
		float progress = (Time.time - startTime) / Duration;

		if (progress >= 1)
		{
			if (!resetLoop)
			{
				return EndValue;
			}
			StartAt(Time.time);
			progress = 0;
		}

		return StartValue + (EndValue - StartValue) * progress;
	}
}
