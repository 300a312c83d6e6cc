/*
 * Switches a PanelFlipper between an empty panel, a text title, examination points, symptom info
 * and symptom points. Each Show method returns the flipper's YieldInstruction so callers can wait
 * for the switch to finish.
 */
using UnityEngine;
using UnityEngine.UI;

public class MidRightSlimPanel : MonoBehaviour {
    private WaitForSeconds tempWaitInstruction = new WaitForSeconds(0.5F);

    [SerializeField]
    private GameObject emptyPanel;
    [SerializeField]
    private GameObject titlePanel;
    [SerializeField]
    private Text textDisplay;
    [SerializeField]
    private GameObject examinationPoints;
    [SerializeField]
    private GameObject symptomInfo;
    [SerializeField]
    private GameObject symptomPoints;

    public PanelFlipper flipper;

    private void Awake() {
        // Sets the starting panel directly rather than going through Show.
        flipper.currentPanel = emptyPanel;
    }

    public GameObject GetCurrent() {
        return flipper.currentPanel;
    }

    public YieldInstruction ShowNothing() {
        // Clears the title text as well, so no old title stays behind the empty panel.
        textDisplay.text = "";
        return flipper.Show(emptyPanel);
    }

    public YieldInstruction ShowText(string text) {
        textDisplay.text = text;
        return flipper.Show(titlePanel);
    }

    public YieldInstruction ShowExaminationPoints() {
        return flipper.Show(examinationPoints);
    }

    public YieldInstruction ShowSymptomInfoIfDeclaredInsane() {
        // Shows symptom info only for a current patient who is declared insane; otherwise the
        // empty panel is shown.
        if (GameDataManager.Instance.currentPatient != null && GameDataManager.Instance.currentPatient.declaredInsane) {
            return ShowSymptomInfo();
        }
        return ShowNothing();
    }

    private YieldInstruction ShowSymptomInfo() {
        // OnEnable is called by hand to refresh the bar before it is shown.
        symptomInfo.GetComponent<SymptomInfoBar>().OnEnable();
        return flipper.Show(symptomInfo);
    }

    public YieldInstruction ShowSymptomPoints() {
        return flipper.Show(symptomPoints);
    }
}
