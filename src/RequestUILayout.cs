/*
 * Inspector settings for one layout: its request window, the objects hidden while it opens and the
 * objects shown when it closes.
 */
using UnityEngine;

[System.Serializable]
public class RequestUILayout
{
    public string layoutName;

    public GameObject requestWindow;

    public GameObject[] deactivateObjects;

    public GameObject[] activateObjects;
}
