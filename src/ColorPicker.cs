/*
 * Builds a ring of colored slices inside this UI element when Return is pressed. Each color in the
 * list gets a tile from the prefab, sized to this element, filled to an equal share of the circle
 * and rotated by its index so the slices sit side by side.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ColorPicker : MonoBehaviour
{

    public GameObject colorTilePrefab;

    public List<Color> colors;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            for (int i = 0; i < colors.Count; i++)
            {
                CreateColorTile(i);
            }
        }
    }


    private void CreateColorTile(int index)
    {

        // With 4 colors each slice spans 90 degrees, so tile 2 gets fill 0.25 and rotation 180.
        float rot = 360f / colors.Count;
        float offset = index * rot;

        GameObject tile = Instantiate(colorTilePrefab);
        Image tileImage = tile.GetComponent<Image>();

        tileImage.color = colors[index];


        RectTransform tileTransform = tile.GetComponent<RectTransform>();

        tile.transform.SetParent(transform, false);
        tileTransform.sizeDelta = this.GetComponent<RectTransform>().sizeDelta;


        tileImage.fillAmount = rot / 360.0f;

        Vector3 tileEuler = tileTransform.localRotation.eulerAngles;
        tileEuler.z = offset;
        tileTransform.localRotation = Quaternion.Euler(tileEuler);
    }
}
