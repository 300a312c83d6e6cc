/*
 * Drives six controls and the needle meters with random per-control weights drawn each time the
 * device is enabled. Every frame Update sets each needle from a weighted sum of control values
 * when its socket is plugged, and fills the progress bar from the running maximum of each
 * control's weighted share.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ExperimentationDeviceOLD : Device
{
    public List<NeedleMeter> needles;
    public Image progressBar;
    public Slider slider;
	public UIKnob middleKnob;
    public UIToggle buttonToggle;
    public UIKnob leftKnob;
	public UIToggle leftFlip;
    public UIToggle rigthFlip;
	public Bool[] cableSockets;

    public int colntrollerCount = 6;
    private float[][] errorWeights = new float[][] { new float[6], new float[6], new float[6] };
    private float[] discoveryWeights = new float[6];
    private float[] maxDiscovery = new float[6];

    const int numberOfControls = 6;

    private int[] links = new int[6];

    void OnEnable()
    {
        SetErrorWeights();
        SetDiscoveryWeights();

        Debug.Log("Combined 1: " + GetCombinedError(0));
        Debug.Log("Combined 2: " + GetCombinedError(1));
        Debug.Log("Combined 3: " + GetCombinedError(2));

        for (int i = 0; i < links.Length; i++)
        {
            links[i] = Random.Range(0, colntrollerCount);
        }

		infoScreen.SetActive(true);
    }

    void Start()
    {
        MainUIHandler.Instance.SendToBack(infoScreen.transform);
    }

    void SetErrorWeights()
    {
        for (int i = 0; i < errorWeights.Length; i++)
        {
            for (int j = 0; j < numberOfControls; j++)
            {
                // Weights have size 0.5 to 1 and an independent coin-flip sign, so all of a
                // needle's weights can share one sign.
                float randomValue = Random.Range(0.5f, 1f) * (Random.value < 0.5 ? -1 : 1);
                errorWeights[i][j] = randomValue;
            }
        }
    }

    void SetDiscoveryWeights()
    {
        for (int i = 0; i < discoveryWeights.Length; i++)
        {
            float randomValue = Random.Range(0.5f, 1f) * (Random.value < 0.5 ? -1 : 1);
            discoveryWeights[i] = randomValue;
        }
    }

    float GetCombinedError(int measureIndex)
    {
        float value = 0;
        if (cableSockets[measureIndex])
        {
            float[] controll = errorWeights[measureIndex];

            for (int i = 0; i < controll.Length; i++)
            {
                // Example: weight -0.8 with the control at 1 contributes -0.4 before Update scales
                // it by 4.
                value += (controll[i] * GetControllerValue(i) * 0.5f);
            }
        }
        return value;
    }

    float GetCombinedCorrectness()
    {
        float value = 0;
        float[] controll = discoveryWeights;

        for (int i = 0; i < maxDiscovery.Length; i++)
        {
            // A negative weight never lifts maxDiscovery above its starting 0, so only controls
            // with positive weights move the bar, each by at most 0.33.
            float localValue = (controll[i] * GetControllerValue(i) * 0.33f);
            // Keeps the best value seen, so the bar does not drop when a control is moved back.
            maxDiscovery[i] = Mathf.Max(maxDiscovery[i], localValue);
        }

        for (int i = 0; i < maxDiscovery.Length; i++)
        {
            value += maxDiscovery[i];
		}
        return value;
    }

    float GetControllerValue(int controllerIndex)
    {
        switch (controllerIndex)
        {
            case 0:
                return middleKnob.value;
            case 1:
                return slider.value;
            case 2:
                return buttonToggle.value;
            case 3:
                return leftKnob.value;
            case 4:
                return leftFlip.value;
            case 5:
                return rigthFlip.value;
        }
        return 0;
    }

    void Update()
    {
        for (int i = 0; i < needles.Count; i++)
        {
            needles[i].SetValue(GetCombinedError(i)*4);
        }
        // The summed maxima are assigned directly, and Image limits fillAmount to 0..1.
        progressBar.fillAmount = GetCombinedCorrectness();
    }
    public override void OnTreatmentEnded()
    {
        StopAllCoroutines();
    }

    void OnDisable()
    {
        OnDeviceRemoved();
    }

    public override void OnDeviceRemoved()
    {
        infoScreen.SetActive(false);
        gameObject.SetActive(false);
    }
}
