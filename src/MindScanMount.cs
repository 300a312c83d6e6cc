/*
 * Sets the sprite and colour of the Image on the effect object, which must carry an Image
 * component.
 */
using UnityEngine;
using UnityEngine.UI;

public class MindScanMount : Mount {
    
    public void SetImage(Sprite sprite, Color color) {
        Image image = effectObject.GetComponent<Image>();
        image.sprite = sprite;
        image.color = color;
    }
}
