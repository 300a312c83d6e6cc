/*
 * Each frame, writes how far each of three sliders is from its target into three float properties
 * of the renderer's material. Start sets all three targets to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurveDevice : MonoBehaviour
{

    public Slider slider1;
    float correctValue1;

    public Slider slider2;
    float correctValue2;

    public Slider slider3;
    float correctValue3;


    public MeshRenderer material;


    void Start()
    {
        correctValue1 = 0f;
        correctValue2 = 0f;
        correctValue3 = 0f;

    }

    float Dist(float a1, float a2)
    {
        // Returns the absolute gap, so a slider at 0.7 against a target of 0 gives 0.7.
        return Mathf.Abs(a1 - a2);
    }

    void Update()
    {
        // Reading .material gives this renderer its own material instance, so other objects that
        // share the material are not changed.
        material.material.SetFloat("_SinBoost", Dist(correctValue1, slider1.value));
        material.material.SetFloat("_SawBoost", Dist(correctValue2, slider2.value));
        material.material.SetFloat("_SquareBoost", Dist(correctValue3, slider3.value));
    }
}
