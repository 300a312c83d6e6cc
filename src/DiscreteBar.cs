/*
 * Mirrors a progress bar as a row of point images, re-evaluated every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DiscreteBar : MonoBehaviour
{
    public List<Image> pointsImages;
    public Sprite pointSprite;
    public Sprite noPointSprite;
    public UIProgressBar matchThisBar;

    void Start()
    {
        
    }

    void Update()
    {
        for (int i = 0; i < pointsImages.Count; i++)
        {
            // With 4 images and value 0.5, image 0 needs 0.25 and image 1 needs 0.5, so two points
            // show filled.
            if(matchThisBar.value >= ((float)(i+1) / pointsImages.Count))
            {
                pointsImages[i].sprite = pointSprite;
            }
            else
            {
                pointsImages[i].sprite = noPointSprite;
            }
        }
    }
}
