/*
 * Groups one popup layout's name, root object and fading canvas group.
 */
using System;
using UnityEngine;

[Serializable]
public class PopupUILayout
{
    public string layoutName;

    public GameObject popupRoot;

    public CanvasGroup canvasGroup;
}
