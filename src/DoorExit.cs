using UnityEngine;

// The escape room's door: once open, the next floor comes
public class DoorExit : MonoBehaviour
{
	public Player player;

	public void StartDoorAnimation()
	{
		GetComponent<Animator>().SetTrigger("Open");
	}

	// Animation event at the end of the door's Open clip
	public void DoorOpenedEvent()
	{
		player.NextLevel();
	}
}
