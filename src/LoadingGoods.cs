/*
 * Lets the player pick one object from a list with the arrow keys and show or hide it with H,
 * using an index that wraps around the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadingGoods : MonoBehaviour
{
    public List<GameObject> objectsToToggle = new List<GameObject>();
    private int currentIndex = 0;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.H) && objectsToToggle.Count > 0)
        {
            GameObject currentObject = objectsToToggle[currentIndex];
            currentObject.SetActive(!currentObject.activeSelf);
        }

        if (Input.GetKeyDown(KeyCode.UpArrow) && objectsToToggle.Count > 0)
        {
            currentIndex = (currentIndex + 1) % objectsToToggle.Count;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow) && objectsToToggle.Count > 0)
        {
            // Adding Count before the modulo keeps the index non-negative, so index 0 wraps to
            // Count - 1.
            currentIndex = (currentIndex - 1 + objectsToToggle.Count) % objectsToToggle.Count;
        }
    }
}
