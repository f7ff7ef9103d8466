using UnityEngine;
using UnityEngine.UI;

// Shows the bonus still to be won on this floor
public class BonusBar : MonoBehaviour
{
	public Text Bar;
	public int Bar_Value;

	void Update()
	{
		Bar.text = new string('|', Bar_Value);
	}
}
