/*
 * Logs the calling game object each time FootStep is invoked.
 */
using UnityEngine;

public class FootStepper : MonoBehaviour
{
	public void FootStep(string foot)
	{
		Debug.Log($"FootStep called by {gameObject}");
	}
}
