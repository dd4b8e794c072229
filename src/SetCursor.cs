/*
 * Swaps in the cursor texture at start, with its hotspot at the top-left corner.
 */
using UnityEngine;

public class SetCursor : MonoBehaviour
{
    public Texture2D CursorTexture;

    private void Start()
    {
        Cursor.SetCursor(CursorTexture, new Vector2(0,0),CursorMode.Auto);   
    }
}
