/*
 * Runs a cups task in one of two modes chosen by version. Mode 1 walks the cups in order, giving
 * each three targets through CupKnob.NewTarget and waiting on its callback. In that mode a wrong
 * answer records a fail and restarts from the first cup, while finishing the last cup records a
 * success. Mode 2 picks random targets and polls every frame until all knobs match. Both modes
 * restart through NewTask, so the coroutine keeps looping until it is stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Device_Cups_UNUSED : Device
{
    public Image wires;
    public List<CupKnob> cupKnobs;

    public int version;

    int[] maxFlappingPositions = new int[] { 11, 11, 11 };
    public List<UnityEngine.UI.Image> skinPieces;

    public override void OnDeviceRemoved()
    {
        infoScreen.SetActive(false);
        this.gameObject.SetActive(false);
    }

    public override void OnTreatmentEnded()
    {
        StopAllCoroutines();
        controls.interactable = false;
    }

    private void OnEnable()
    {
        skinPieces.Map(s => s.color = Patient.Get().data.skinColor);

        ResetAllCupKnobs();

        wires.fillAmount = 0f;
        this.Tween(p => wires.fillAmount = p, 0.5f);

        infoScreen.SetActive(true);

        MainUIHandler.Instance.SendToBack(infoScreen.transform);

        NewTask();
    }

    private void ResetAllCupKnobs()
    {
        foreach (var cupKnob in cupKnobs)
        {
            cupKnob.Reset();
        }
    }

    private void NewTask()
    {
        StartCoroutine(DoTaskFlow());
    }

    IEnumerator DoTaskFlow()
    {
        if (version == 1)
        {
            foreach (var cupKnob in cupKnobs)
            {
                cupKnob.cup.lamp.enabled = false;


                // Clears each cup's completion lamp at the start of a round.
                cupKnob.completedLamp.color = cupKnob.offLampColor;
            }

            yield return new WaitForSeconds(1f);

            int currentCupIndex = 0;
            while (currentCupIndex < cupKnobs.Count)
            {
                var taskKnob = cupKnobs[currentCupIndex];

                int numberOfSubtasks = 3;
                int tasksDone = 0;

                while (tasksDone < numberOfSubtasks)
                {
                    bool taskDone = false;
                    bool correct = false;
                    // The knob reports its result through this callback, and the flags it sets end
                    // the WaitUntil below.
                    Action<bool> resolveMethod = (bool succes) =>
                    {
                        taskDone = true;
                        correct = succes;
                    };

                    // Lerp clamps t, so subtasks 0 and 1 get speed 1 and subtask 2 gets about
                    // 1.67, plus 0.5 per cup index.
                    float speed = Mathf.Lerp(1f, 3f, (float)(tasksDone - 1) / numberOfSubtasks) + currentCupIndex * 0.5f;

                    if (tasksDone == 0)
                    {
                        // The first target of the first cup, or of any cup before a correct use
                        // exists, gets speed 0.
                        if (currentCupIndex == 0 || NumberOfCorrectUses() == 0)
                        {
                            speed = 0;
                        }
                    }

                    taskKnob.NewTarget(resolveMethod, speed);

                    // Pitch rises two semitones per subtask and per cup; for example, subtask 1 on
                    // cup 1 gives 2^(4/12) ≈ 1.26.
                    taskKnob.currentCorrectPitchMultiplier = 1f * Mathf.Pow(2, (float)(2 * (tasksDone + currentCupIndex)) / 12);

                    yield return new WaitUntil(() => { return taskDone; });

                    tasksDone++;
                    if (!correct)
                    {
                        // A wrong answer starts a fresh coroutine and ends this one, so progress
                        // on earlier cups is lost.
                        AddFailStats();
                        yield return new WaitForSeconds(1f);
                        NewTask();
                        yield break;
                    }
                    else
                    {
                        if (tasksDone == numberOfSubtasks)
                        {
                            // A cup is marked completed only after its third correct subtask, and
                            // the last cup also ends the round with a success.
                            taskKnob.OnCompleted();
                            if (currentCupIndex == cupKnobs.Count - 1)
                            {
                                AudioHandler.Instance.completed.Play(1f, 1f);
                                yield return new WaitForSeconds(0.5f);
                                AddSuccesStats();
                                yield return new WaitForSeconds(2f);
                                NewTask();
                                yield break;
                            }
                        }
                    }

                    yield return new WaitForSeconds(0.1f);
                }

                currentCupIndex++;
            }
        }
        else if (version == 2)
        {
            bool taskDone = false;

            // Int Random.Range excludes 12, so each target is 4 to 11.
            maxFlappingPositions = new int[] { UnityEngine.Random.Range(4, 12), UnityEngine.Random.Range(4, 12), UnityEngine.Random.Range(4, 12) };
            while (taskDone == false)
            {
                taskDone = true;
                // A single mismatched knob keeps the loop waiting another frame.
                for (int i = 0; i < cupKnobs.Count; i++)
                {
                    if (cupKnobs[i].knob.currentStep != maxFlappingPositions[i])
                    {
                        taskDone = false;
                    }
                }
                yield return null;
            }
            AudioHandler.Instance.completed.Play(1f, 1f);
            yield return new WaitForSeconds(0.5f);
            AddSuccesStats();
            yield return new WaitForSeconds(2f);
            NewTask();
            yield break;
        }

    }

    public override void Decouple()
    {
        StopAllCoroutines();
        base.Decouple();
        // The current fill is captured so the wires retract from their present level.
        float wiresFillAmount = wires.fillAmount;
        this.Tween(p => wires.fillAmount = Mathf.Lerp(wiresFillAmount, 0f, p), 0.5f);
    }
}
