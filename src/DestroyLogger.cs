/*
 * Logs each destroyed GameObject's name with a stack trace including file and line information, so
 * the caller of the destruction can be found.
 */
using UnityEngine;
using System.Diagnostics;

public class DestroyLogger : MonoBehaviour
{
    void OnDestroy()
    {
        UnityEngine.Debug.Log(
            "ZERSTÖRT: " + gameObject.name +
            "\n\nStack:\n" + new StackTrace(true),
            this
        );
    }
}
