/*
 * On Awake, loads the scene at build index 1, but only when the process was started with the
 * -launcher argument.
 */
using System.Linq;
using UnityEngine;

public class Startup : MonoBehaviour
{
    void Awake()
    {
        if(!System.Environment.GetCommandLineArgs().ToList().Contains("-launcher")) {
            return;
        }
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
    }
}
