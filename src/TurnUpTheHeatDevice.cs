/*
 * Each physics step, eases a hidden knob image toward the player knob's angle by 1% of the gap,
 * and the gap sets how much a needle jitters. The needle's target falls from 80 degrees as the
 * knob value rises, plus a fast sine wobble scaled by the jitter. A gap of 50 degrees or more
 * turns the camera background red and pins the target at 90. The needle's resulting angle also
 * paints the background red or green by range.
 */
using UnityEngine;
using UnityEngine.UI;

public class TurnUpTheHeatDevice : MonoBehaviour
{
    public Knob knob;
    public Image indicatorNeedle;
    public Image secretKnob;

    public AnimationCurve swingIntensityCurve;

    float secretRotation;

    void Start()
    {

    }

    void FixedUpdate()
    {


        // The float cast avoids integer division, so knob value 3 of 6 steps gives 0.5.
        float knobValue = (float)knob.knobValue / knob.steps;

        float correctRotation = knob.transform.eulerAngles.z;


        secretRotation = Mathf.LerpAngle(secretRotation, correctRotation, 0.01f);



        secretKnob.transform.eulerAngles = new Vector3(0, 0, secretRotation);


        // DeltaAngle returns the shortest signed difference, so the gap is between 0 and 180
        // degrees.
        float diff = Mathf.Abs(Mathf.DeltaAngle(secretRotation, correctRotation));

        float swingIntensity = 0f;

        bool isRed = false;

        // Below 10 degrees the jitter is a fixed 7. From 10 to 30 it is diff − 3, so 20 gives 17.
        // From 30 to 50 it is diff × 2, so 40 gives 80.
        if (diff < 10f)
        {
            swingIntensity = 7f;
        }
        else
        if (diff < 30f)
        {
            swingIntensity = diff - 3f;
        }
        else
        if (diff < 50f)
        {

            swingIntensity = diff * 2f;

        }
        else
        {
            FindObjectOfType<Camera>().backgroundColor = (Color.red);

            isRed = true;

        }

        // Only the 48-per-second term has a non-zero weight, so crackle stays between −1 and 1.
        float crackle = Mathf.Sin(Time.time * 1f) * 0f + Mathf.Sin(Time.time * 4f) * 0f + Mathf.Sin(Time.time * 48f) * 1f;


        // With a knob value of 0.5 and no crackle, the target is 80 − 90 = −10 degrees.
        var targetValue = 80f + -90f * knobValue * 2f + crackle *  swingIntensity;


        if (isRed)
        {
            targetValue = 90f;
        }

        var angle = Mathf.LerpAngle(indicatorNeedle.transform.eulerAngles.z, targetValue  , 0.1f);


        indicatorNeedle.transform.eulerAngles = new Vector3(0, 0, angle % 360f);

        // eulerAngles.z reads back between 0 and 360, so a target of −10 shows as 350, which is
        // outside both colour ranges.
        if (indicatorNeedle.transform.eulerAngles.z > 90f && indicatorNeedle.transform.eulerAngles.z < 180f)
        {
            FindObjectOfType<Camera>().backgroundColor = (Color.red);
        }


        if (indicatorNeedle.transform.eulerAngles.z < 270f && indicatorNeedle.transform.eulerAngles.z > 180f)
        {
            FindObjectOfType<Camera>().backgroundColor = (Color.green);
        }

    }
}
