/*
 * Loads the named scene as soon as this object starts, replacing the current one; Update does
 * nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class Logo : MonoBehaviour
{
    void Start()
    {
        SceneManager.LoadScene("STO Radio-Consolesonly");
    }
    void Update()
    {
        
    }
}
