/*
 * Returns to the main menu scene when the back action fires.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CreditsEvents : MonoBehaviour
{
    void Start()
    {
    }

    public void OnBack()
    {
        SceneManager.LoadScene("MainMenu");
    }
}
