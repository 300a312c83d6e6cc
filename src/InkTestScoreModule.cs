/*
 * Keeps a 0 to 3 score for the ink test as a singleton set in Awake and lights one lamp per point.
 * RecordResult changes the score at once, but the sound and lamp change wait visualsDelay, so
 * callers can read the new score before the visuals catch up. Once the score reaches three,
 * further results are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InkTestScoreModule : MonoBehaviour {

    private int POINTS_TO_WIN = 3;
    [HideInInspector]
    public int currentPoints { get; private set; }
    private static InkTestScoreModule instace;
    [SerializeField]
    private Image[] lamps;

    public static InkTestScoreModule Get() {
        return instace;
    }

    private void Awake() {
        instace = this;
    }

    void OnEnable() {
        currentPoints = 0;
        // SetLamp is 1-based, so lamps needs at least three entries.
        SetLamp(1, false); SetLamp(2, false); SetLamp(3, false);
    }

    public bool HasEnoughPointsToWin() {
        return currentPoints == POINTS_TO_WIN;
    }

    public void RecordResult(bool correct, float visualsDelay = 1f) {
        if (HasEnoughPointsToWin()) {
            return;
        }
        currentPoints += correct ? 1 : -1;
        // The clamp keeps a wrong answer at 0 from going negative, and a right answer at 3 from
        // going above it.
        currentPoints = Mathf.Clamp(currentPoints, 0, POINTS_TO_WIN);

        StartCoroutine(DoRecordResult(correct, visualsDelay));
    }

    private IEnumerator DoRecordResult(bool correct, float visualsDelay = 1f) {
        yield return new WaitForSeconds(visualsDelay);
        (correct ? AudioHandler.Instance.mindscanCorrectSound : AudioHandler.Instance.mindscanWrongSound).Play();
        if (!correct) {
            // The coroutine reads currentPoints when it resumes, not when it was started.
            TurnOffLamp();
        }
        if (correct) {
            TurnOnLamp();
        }
    }

    private void TurnOnLamp() {
        SetLamp(currentPoints, true);
    }

    private void TurnOffLamp() {
        // After a wrong answer the score is already lowered, so the lamp one above it is the one
        // that was lit: 2 to 1 turns off lamp 2. At 0 it turns off lamp 1, which is already off.
        SetLamp(currentPoints+1, false);
    }

    private void SetLamp(int point, bool active) {
        lamps[point-1].gameObject.SetActive(active);
    }
}
