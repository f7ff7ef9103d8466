using UnityEngine;

// The tower's final door, opened by the ending's cutscene
public class FinalDoorExit : MonoBehaviour
{
	public void StartDoorAnimation()
	{
		GetComponent<Animator>().SetTrigger("Open");
	}
}
