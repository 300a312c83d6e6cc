/*
 * Runs a timing game: a highlight material steps through lamps in the sequence given by order, at
 * a speed picked at random for each run. Submit stops the stepping and records success if the lamp
 * index reached equals correctIndex. It then blinks that lamp three times and starts a new run
 * after one second. running is non-null only while the stepping loop runs, so Submit is ignored
 * during a submit flow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TimingDevicePrototype : Device
{
    public int correctIndex;
    
    public int[] order;

    public List<Image> lamps;
    public Material highlighted;

    protected bool highlightOn = true;

    /// <summary>
    /// Indexes into order, not into lamps, and keeps its value across runs.
    /// </summary>
    int counter;
    float blinkSpeed;

    Coroutine running;

    private void OnEnable()
    {
        Run();

        infoScreen.SetActive(true);

        infoScreen.SetActive(true);

    }

    public void Submit() {
        if (running != null) {
            StartCoroutine(DoSubmitionFlow());
        }
    }

    IEnumerator DoSubmitionFlow() {
        if (running != null) {
            StopCoroutine(running);
            running = null;
        }

        if (CurrentIndex() == correctIndex)
        {
            AddSuccesStats();
        }
        else
        {
            AddFailStats();
        }

        // Flashes the lamp three times, 0.2 seconds per flash.
        for (int i = 0; i < 3; i++)
        {
            yield return new WaitForSeconds(0.1f);
            lamps[CurrentIndex()].material = null;
            yield return new WaitForSeconds(0.1f);
            lamps[CurrentIndex()].material = highlightOn ? highlighted : null;
        }

        yield return new WaitForSeconds(1f);

        Run();
    }

    int CurrentIndex()
    {
        return order[counter];
    }

    void Run() {
        running = StartCoroutine(DoRunning());
    }

    IEnumerator DoRunning()
    {

        // Each step lasts 0.07 to 0.12 seconds, and the value is fixed for the whole run.
        blinkSpeed = UnityEngine.Random.Range(0.07f, 0.12f);
        WaitForSeconds wait = new WaitForSeconds(blinkSpeed);

        while (true)
        {
                 yield return wait;
            // Clears the current lamp before advancing, so only one lamp is highlighted at a time.
            lamps[CurrentIndex()].material = null;
            counter++;
            counter %= order.Length;
            lamps[CurrentIndex()].material = highlightOn ? highlighted : null;
        }
    }

    public override void OnTreatmentEnded()
    {
        StopAllCoroutines();
    }
/// <summary>
/// Disabling the object also hides the info screen, through OnDeviceRemoved.
/// </summary>
private void OnDisable()
    {
        OnDeviceRemoved();
    }
    public override void OnDeviceRemoved()
    {
        infoScreen.SetActive(false);
        gameObject.SetActive(false);
    }
}
