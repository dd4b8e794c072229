/*
 * Each frame writes the 0–1 TransitionValue slider to "_Animation_Factor" on the Image's material,
 * so the effect can be scrubbed in the inspector or animated.
 */
using UnityEngine;
using UnityEngine.UI;

public  class TitleFXControls : MonoBehaviour {

    [TextArea]
    public string Instructions = " You need to Switch to Manual Mode in The Material ";
    
    [Range(0f, 1f)]
    [Space(10)]
    public float TransitionValue;

    public Image image;
    
    Material material;
        
    // Use this for initialization
    void Start () {
		if(image == null)
        {
            // Falls back to an Image on this object when none is assigned.
            image = GetComponent<Image>();
        }

        material = image.material;


        
    }
	
	// Update is called once per frame
	void Update () {


        material.SetFloat("_Animation_Factor", TransitionValue);

    }
}
