/*
 * Drives one cup's visuals each frame: the skin animation frame follows the knob's step, and
 * shader values follow the flap speed and amplitude that device code sets.
 */
using UnityEngine;
using UnityEngine.UI;

public class Cup : MonoBehaviour
{
    public SimpleSpriteAnimation skinAnimation;
    public Image skinWrinkle;

    public UIKnob controlKnob;
    public float flapSpeed { get; private set; }
    public float flapAmplitude { get; private set; }

    public Image lamp;

    public AudioSource suckingAudio;

    public void SetFlapSpeed(float flapSpeed)
    {
        this.flapSpeed = flapSpeed;
    }

    public void SetFlapAmplitude(float amplitude)
    {
        flapAmplitude = amplitude;
    }

    void Start()
    {
    }

    void LateUpdate()
    {
        skinAnimation.SetCurrentFrame(controlKnob.currentStep);
        // flapSpeed is added to the material's current _Frequency every frame, so it acts as a
        // per-frame increment rather than a fixed value.
        skinAnimation.displayImage.material.SetFloat("_Frequency", flapSpeed + skinAnimation.displayImage.material.GetFloat("_Frequency"));
        skinAnimation.displayImage.material.SetFloat("_Intensity", flapAmplitude);

        // The devices slide cups in to local y 0, so the wrinkle appears only once a cup is fully
        // in place.
        skinWrinkle.enabled = transform.localPosition.y == 0;
    }
}
