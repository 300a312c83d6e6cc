/*
 * Runs a search minigame. The player moves an aim across a touch screen to find which of up to
 * three on-screen symbols is the real one, then presses the button that shows it. DoNextTaskFlow
 * lays out a round. Update shades each symbol and sets the search sounds every frame, based on
 * distance to the aim. DoSubmitionFlow judges a press, records success or failure and calls
 * NextTask, keeping controls disabled until the next round is laid out. tvSymbolSprites links
 * layout and judging: its first entry is the correct symbol and carries the winning button index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

public class PersonalityA_SymbolSearch : Device
{

    [System.Serializable]
    public class SymbolPoint
    {
        public Material material;
        public Image image;
        public Transform point;
        public bool correct;
    }

    [System.Serializable]
    public class SymbolSprites
    {
        [HideInInspector]
        public int index;
        public Sprite big;
        public Sprite small;
    }
    public AudioSource searchSound1;
    public AudioSource searchSound2;
    public Transform screenBorder;
    public UIButton touchScreen;
    public Transform aim;
    public List<SymbolPoint> symbolPoints;

    /// <summary>
    /// The first one to three symbolPoints used by the current round, in shuffled order.
    /// </summary>
    public List<SymbolPoint> currentlyUsedSymbolPoints;
    public List<Image> buttonSymbolDisplays;
    public Sprite transparent;
    public List<UIButton> buttons;
    public Sprite wrongButtonSprite;
    public Sprite rightButtonSprite;

    public Transform leftMount;
    public Transform rightMount;

    public List<SymbolSprites> symbolSprites;
    /// <summary>
    /// This round's on-screen symbols, in the same order as currentlyUsedSymbolPoints; entry 0 is
    /// the correct one.
    /// </summary>
    private List<SymbolSprites> tvSymbolSprites;

    /// <summary>
    /// Each activation recenters the aim, shows the info screen, mounts the device if a mount is
    /// assigned, and starts a round or the no-personality message.
    /// </summary>
    private void OnEnable()
    {
        // Reset
        aim.transform.localPosition = Vector3.zero;

        MainUIHandler.Instance.SendToBack(infoScreen.transform);
        infoScreen.SetActive(true);
        if(mount != null)
        {
            mount.MountToPatient();
        }
        NextTask();
    }

    /// <summary>
    /// World distance from the aim divided by 60, giving the scale that Update's shading and sound
    /// formulas use.
    /// </summary>
    float DistToAim(Transform from)
    {
        Vector2 pos = aim.transform.position;

        return Vector2.Distance(pos, from.position) / 60f;
    }

    void Update()
    {
		// The mounts turn toward angles taken from the aim's local x and y, easing by
		// Time.deltaTime * 20 each frame.
		leftMount.SetLocalEulerZAngle(Mathf.LerpAngle(leftMount.eulerAngles.z, aim.localPosition.x, Time.deltaTime * 20));
		rightMount.SetLocalEulerZAngle(Mathf.LerpAngle(rightMount.eulerAngles.z, aim.localPosition.y, Time.deltaTime * 20));

		leftMount.SetLocalXPossition(-10);
		rightMount.SetLocalXPossition(10);

        // Releasing the mouse drops the highlight set in OnTochScreenTouched.
        if (Input.GetMouseButtonUp(0))
        {
            touchScreen.overrideMaterial = null;
        }
        float minDist = 1000;
        // Without a personality there is nothing to find, so the shutter is closed and shading
        // stops.
        if(!Patient.Get().stats.hasPersonality)
        {
            if(MainUIHandler.Instance.screenShutter.isOpen)
            {
                MainUIHandler.Instance.screenShutter.Close();
            }

            return;
        }

        foreach (SymbolPoint symbolPoint in currentlyUsedSymbolPoints)
        {
            float val = DistToAim(symbolPoint.point);
            minDist = Mathf.Min(val, minDist);

            // Intensity grows with the cube of distance, scaled by min(correct uses + 1, 3) / 3,
            // so early rounds shade more gently. At distance 0.5 with no correct uses: 0.125 / 3 ≈
            // 0.042.
            val = Mathf.Pow(val, 3);

            float correctCountHelper = Mathf.Min(NumberOfCorrectUses() + 1, 3);

            val = val * correctCountHelper / 3;

            // Decoys keep a floor of 0.05 / (min(correct uses, 4) * 2 + 1), so only the correct
            // symbol can fade fully near the aim. The floor is 0.05 with no correct uses, 0.01 at
            // two, and about 0.0056 from four on.
            if(!symbolPoint.correct)
            {
                val = Mathf.Max(0.05f / (Mathf.Min(NumberOfCorrectUses(), 4) * 2 + 1), val);
            }
            symbolPoint.material.SetFloat("_Intensity", val);
        }

        // The sound tracks the nearest symbol: at minDist 0.25 the first source plays at 0.05, and
        // the second at 0.1 with pitch 0.6.
        searchSound1.volume = 0.2f * minDist;
        searchSound2.volume = 0.15f - searchSound1.volume;

        searchSound2.pitch = 1.1f - minDist * 2;
    }

    public void OnTochScreenTouched()
    {
        touchScreen.overrideMaterial = touchScreen.highlightMaterial;
        Vector2 mousePosition = MainUIHandler.Instance.MousePosition();

        aim.position = mousePosition;

        // After jumping to the pointer, the aim is clamped in local space to half the border's
        // width and height on either side of zero.
        float width = screenBorder.GetComponent<RectTransform>().rect.width;
        float height = screenBorder.GetComponent<RectTransform>().rect.height;
        aim.transform.localPosition = new Vector3(Mathf.Clamp(aim.transform.localPosition.x, -width / 2, width / 2), Mathf.Clamp(aim.transform.localPosition.y, -height / 2, height / 2), aim.transform.localPosition.z);
    }

    public void OnButtonClicked(int index)
    {
        StartCoroutine(DoSubmitionFlow(index));
    }

    /// <summary>
    /// Compares the pressed index with the one stored on tvSymbolSprites[0]. It flashes the button
    /// four times with the right or wrong sprite, records the result and starts the next round;
    /// only DoNextTaskFlow re-enables controls.
    /// </summary>
    IEnumerator DoSubmitionFlow(int index)
    {
        OnExecutionFlowStarted();
        controls.interactable = false;
        yield return new WaitForSeconds(0.5f);

        if (index == tvSymbolSprites[0].index)
        {
            for(int i = 0; i < 4; i++)
            {
                buttons[index].overrideSprite = rightButtonSprite;
                yield return new WaitForSeconds(0.1f);

                buttons[index].overrideSprite = buttons[index].normalSprite;
                yield return new WaitForSeconds(0.1f);
            }
            buttons[index].overrideSprite = rightButtonSprite;
            AddSuccesStats();
            yield return new WaitForSeconds(0.5f);
            

            buttons[index].overrideSprite = null;
            buttons[index].Deselect();
            NextTask();
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                buttons[index].overrideSprite = wrongButtonSprite;
                yield return new WaitForSeconds(0.1f);

                buttons[index].overrideSprite = buttons[index].normalSprite;
                yield return new WaitForSeconds(0.1f);
            }
            buttons[index].overrideSprite = wrongButtonSprite;
            yield return new WaitForSeconds(0.5f);

            buttons[index].overrideSprite = null;
            buttons[index].Deselect();
            AddFailStats();
            NextTask();
        }
    }

    void NextTask()
    {
        // A round starts only if the patient has a personality and the personality bar is not
        // cooling down. Otherwise the bottom-right TV types the no-personality text after one
        // second, controls are disabled and the shutter closes.
        if (Patient.Get().stats.hasPersonality && !MainUIHandler.Instance.patientMonitor.personalityBar.coolDownInfo.isOnCooldown)
        {
            StartCoroutine(DoNextTaskFlow());
        }
        else
        {
            this.Invoke(() =>
            {
                return MainUIHandler.Instance.bottomRightTV.WriteOutOneLetterAtATime(Texts.Original.noPersonalityFound.Translation());
            }, 1f);

            controls.interactable = false;
            MainUIHandler.Instance.screenShutter.Close();
        }
    }

    public IEnumerator DoNextTaskFlow()
    {
        controls.interactable = false;
        foreach (Image image in buttonSymbolDisplays)
        {
            image.sprite = transparent;

        }
        currentlyUsedSymbolPoints.Clear();

        // The symbol count grows with correct uses: 1 with none, 2 with one, 3 from two on.
        int count = Mathf.Min(NumberOfCorrectUses() + 1, 3);
        
        for (int i = 0; i < count; i++)
        {
            currentlyUsedSymbolPoints.Add(symbolPoints[i]);
        }

        // Every slot is hidden and unmarked first, so slots left out of this round stay off.
        foreach (var symbolPoint in symbolPoints)
        {
            symbolPoint.image.enabled = false;
            symbolPoint.correct = false;
        }

        yield return new WaitForSeconds(0.25f);


        // Each symbol is placed at random in a 70 by 70 box and rerolled until it is at least 40
        // units from every earlier one.
        for (int i = 0; i < currentlyUsedSymbolPoints.Count; i++)
        {
            bool retry = false;
            do
            {
                currentlyUsedSymbolPoints[i].point.transform.localPosition = new Vector2(UnityEngine.Random.Range(-35f, 35f), UnityEngine.Random.Range(-35f, 35f));
        
                for (int j = 0; j < i; j++)
                {
                    if (Vector2.Distance(currentlyUsedSymbolPoints[j].point.transform.localPosition, currentlyUsedSymbolPoints[i].point.transform.localPosition) < 40)
                    {
                        retry = true;
                        break;
                    }
                    else { retry = false; }
                }
            }
            while (retry == true);
        }

        // Drawing from a shuffled copy gives the on-screen symbols without repeats; shuffling the
        // slots puts the correct one at a random place.
        List<SymbolSprites> taskSprites = new List<SymbolSprites>(symbolSprites);
        taskSprites.ShuffleInPlace();
        currentlyUsedSymbolPoints.ShuffleInPlace();

        tvSymbolSprites = new List<SymbolSprites>();

        foreach (var item in currentlyUsedSymbolPoints)
        {
            item.image.sprite = taskSprites[0].big;

            tvSymbolSprites.Add(taskSprites[0]);
            taskSprites.RemoveAt(0);
        }
        currentlyUsedSymbolPoints[0].correct = true;

        // Only the correct symbol goes back into the pool, so no decoy from the screen appears on
        // a button. Because it was added last, trimming from the front keeps it while at least one
        // button display exists.
        taskSprites.Add(tvSymbolSprites[0]);

        while (taskSprites.Count > buttonSymbolDisplays.Count)
        {
            taskSprites.RemoveAt(0);
        }
        taskSprites.ShuffleInPlace();

        // Eight 0.1-second rolls of random symbols play before the real ones are set.
        int numberOfRolls = 8;

        for (int i = 0; i < numberOfRolls; i++)
        {
            yield return new WaitForSeconds(0.1f);
            for (int j = 0; j < taskSprites.Count; j++)
            {
                buttonSymbolDisplays[j].sprite = symbolSprites.RandomElement().small;
            }
        }

        // Each pool entry records its button position, which DoSubmitionFlow compares against.
        for (int i = 0; i < taskSprites.Count; i++)
        {
            taskSprites[i].index = i;
            buttonSymbolDisplays[i].sprite = taskSprites[i].small;
        }      
        controls.interactable = true;
        foreach (var symbolPoint in currentlyUsedSymbolPoints)
        {
            symbolPoint.image.enabled = true;
        }
    }

    /// <summary>
    /// Resets every display, button and slot, restoring intensity 1, then hides the info screen and
    /// deactivates the device.
    /// </summary>
    public override void OnDeviceRemoved()
    {
        foreach (Image image in buttonSymbolDisplays)
        {
            image.sprite = transparent;
        }
        foreach (UIButton button in buttons)
        {
            button.overrideSprite = null;
            button.Deselect();
        }

        foreach (var symbolPoint in symbolPoints)
        {
            symbolPoint.material.SetFloat("_Intensity", 1);
            symbolPoint.correct = false;
            symbolPoint.image.enabled = false;
        }
        infoScreen.SetActive(false);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Stops any round layout or submission in progress.
    /// </summary>
    public override void OnTreatmentEnded()
    {
        StopAllCoroutines();
    }

    public override Mount FindMountForCurrentPatient()
    {
        return mount;
    }


}
