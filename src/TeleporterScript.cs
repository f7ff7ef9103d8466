using UnityEngine;

// Sends the player crouching on it to its pair
public class TeleporterScript : MonoBehaviour
{
	public TeleporterScript Pair;
	public Player player;

	public void Teleport()
	{
		player.fromParticles.transform.position = transform.position;
		player.toParticles.transform.position = Pair.transform.position;
		player.fromParticles.Play();
		player.toParticles.Play();

		player.TeleportPosition(Pair.transform.position, 900);
	}
}
