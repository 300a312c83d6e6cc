/*
 * Runs a timing minigame. Lamps light one at a time in the sequence given by order, and the player
 * must Submit while the lamp at correctIndex is lit. DoRunning steps the sequence at a speed set
 * by stress and experience. Submit stops it, and DoSubmitionFlow judges the lit lamp before
 * restarting the run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StressDeviceA_Heart : Device
{
    public SimpleSpriteAnimation heart;

    public int correctIndex;
    public int[] order;
    public List<Image> lamps;

    public AudioInfo heartBeat;

    int counter;
    float blinkDuration;

    Coroutine running;

    void OnEnable()
    {
        Run();

        infoScreen.SetActive(true);
        infoScreen.SetActive(true);
    }

    void Update()
    {
        // Lerp with t 0.5 gives the midpoint, 0.75 * blinkDuration + 0.05; a blink of 0.1 gives
        // 0.125.
        heart.frameRate = Mathf.Lerp(blinkDuration * 1.5f, 0.1f, 0.5f);
    }

    public void Submit()
    {
        // Only a running sequence can be submitted; clearing running ignores further presses until
        // Run starts again.
        if (running != null)
        {
            StopCoroutine(running);
            running = null;
            StartCoroutine(DoSubmitionFlow());
        }
    }

    IEnumerator DoSubmitionFlow()
    {
        OnExecutionFlowStarted();

        // A press one step early still counts, because the lamp advances after a quarter blink.
        if(NextIndex() == correctIndex)
        {
            yield return new WaitForSeconds(blinkDuration / 4);
            IncrementCounter();
        }
        for (int i = 0; i < 3; i++)
        {
            yield return new WaitForSeconds(0.1f);
            lamps[CurrentIndex()].enabled = false;
            yield return new WaitForSeconds(0.1f);
            lamps[CurrentIndex()].enabled = true;
        }

        if (CurrentIndex() == correctIndex)
        {
            AddSuccesStats();
        }
        else
        {
            AddFailStats();
        }
        yield return new WaitForSeconds(1f);
        Run();
    }

    int CurrentIndex()
    {
        return order[counter];
    }

    int NextIndex()
    {
        return order[(counter + 1) % order.Length];
    }

    void Run()
    {
        running = StartCoroutine(DoRunning());
    }

    IEnumerator DoRunning()
    {
        // Higher stress shortens the blink. Early on (fewer than five correct uses, or day 3 or
        // earlier), stress 0 gives 0.15 / 4^0.4 * 1.25 ≈ 0.108 s; later, stress 2 gives 0.15 / 2 =
        // 0.075 s.
        int stress = 6 - GameDataManager.Instance.currentPatient.healthPoints;

        blinkDuration = 0.15f;
        if (NumberOfCorrectUses() < 5 || GameDataManager.Instance.GetCurrentDay() <= 3)
        {
            blinkDuration = blinkDuration / Mathf.Pow(stress + 4, 0.4f);
            blinkDuration *= 1.25f;
        }
        else
        {
            blinkDuration = blinkDuration / Mathf.Sqrt(stress + 2);
        }

        WaitForSeconds wait = new WaitForSeconds(blinkDuration);
        while (true)
        {
            IncrementCounter();
            yield return wait;
        }
    }

    void IncrementCounter()
    {
        lamps[CurrentIndex()].enabled = false;
        counter++;
        counter %= order.Length;
        lamps[CurrentIndex()].enabled = true;

        // Beats fall on the first, last and correct lamps; the pitch is 1 at a 0.075 s blink.
        if (CurrentIndex() == 0 || CurrentIndex() == lamps.Count - 1 || CurrentIndex() == correctIndex)
        {
            heart.Resume();
            heartBeat.Play(0.5f, 0.075f / blinkDuration);
        }
    }

    public override void OnTreatmentEnded()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Disabling also runs the removal cleanup.
    /// </summary>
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
