/*
 * Builds a randomly mirrored blot from three images and copies the first image's sprite and colour
 * onto the mount's effect at quarter alpha. Turning the picture on or off also toggles the mount
 * effect, so mount must be assigned before any call.
 */
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MindScanA_Ink_Display : MonoBehaviour {

    public GameObject picture;
    public Image image1;
    public Image image2;
    public Image image3;
    public Sprite[] imageSprites;
    [HideInInspector]
    public MindScanMount mount;

    public void CreateNewImage(Association association) {

        // The colour changes only for a non-null association whose colour test passes. Otherwise
        // earlier colours remain, and image3's colour is never set here.
        if (association != null && association.color) {
            image1.color = image2.color = association.color;
        }

        image1.rectTransform.localScale = new Vector3(1f, Random.value < 0.5f ? 1 : -1, 1f);
        // image2 is always flipped horizontally against image1. Each vertical flip is a coin toss.
        image2.rectTransform.localScale = new Vector3(-1f, Random.value < 0.5f ? 1 : -1, 1f);
        image3.rectTransform.localScale = new Vector3(1f, Random.value < 0.5f ? 1 : -1, 1f);

        // When image1 and image2 share a vertical orientation, image3 gets the opposite: both 1
        // makes image3 -1.
        if (image1.rectTransform.localScale.y == image2.rectTransform.localScale.y) {
            image3.rectTransform.localScale = new Vector3(1f, -image1.rectTransform.localScale.y, 1f);
        }

        image1.sprite = RandomImageSprite();
        image2.sprite = RandomImageSprite();
        image3.sprite = RandomImageSprite();
        mount.SetImage(image1.sprite, new Color(image1.color.r, image1.color.g, image1.color.b, 0.25f));
        TurnOnPicture();
    }

    private Sprite RandomImageSprite() {
        // The integer Range excludes its upper bound, so any index can come up and sprites may
        // repeat.
        return imageSprites[Random.Range(0, imageSprites.Length)];
    }

    public void TurnOnPicture() {
        picture.SetActive(true);
        mount.SetEffectActive(true);
    }

    public void TurnOffPicture() {
        picture.SetActive(false);
        mount.SetEffectActive(false);
    }
}
