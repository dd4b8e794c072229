using UnityEngine;

public class ShowCase : MonoBehaviour {

    public float speed;
    public int childc;
    public GameObject grandChild;
    
    private void Start()
    {
        // Cached once, so children added later are never shown.
        childc = this.transform.childCount;
    }
    void Update () {
		
        // Shows exactly one child by elapsed time. With speed 2, each child shows for half a
        // second. Once shownIndex reaches childc, every child stays hidden.
        int shownIndex = Mathf.FloorToInt(Time.time * speed);


        for( int i = 0; i < childc; i++)
        {
            if(i == shownIndex)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }
	}
}
