/*
 * Switches on chevron objects one at a time in array order with a fixed delay and can switch them
 * all off again; isDialing keeps a second sequence from starting while one runs.
 */
using UnityEngine;
using System.Collections;

public class StargateDial : MonoBehaviour
{
    [Header("Chevron Objekte in Reihenfolge")]
    public GameObject[] chevrons;

    [Header("Zeit zwischen Aktivierungen")]
    public float activationDelay = 0.5f;

    private bool isDialing = false;

    public void StartDialSequence()
    {
        if (!isDialing)
        {
            StartCoroutine(ActivateChevrons());
        }
    }

    private IEnumerator ActivateChevrons()
    {
        isDialing = true;

        foreach (var chevron in chevrons)
        {
            if (chevron != null)
            {
                chevron.SetActive(true);
            }

            // The wait follows every slot, including the last and any null ones, so 9 slots at 0.5
            // s keep isDialing true for 4.5 s.
            yield return new WaitForSeconds(activationDelay);
        }

        isDialing = false;
    }

    /// <summary>
    /// Only deactivates the chevrons; isDialing is left as it is.
    /// </summary>
    public void ResetChevrons()
    {
        foreach (var chevron in chevrons)
        {
            if (chevron != null)
            {
                chevron.SetActive(false);
            }
        }
    }
}
