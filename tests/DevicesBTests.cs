/*
 * Drives the blood, nose, cups and mind-maze devices and checks what the treatment does to the
 * patient: fewer symptom points on success, the device's fail count on a mistake, and the
 * treatment moving to another equipped device when one stops being usable. ToTreatment sets up the
 * patient Anna with the symptoms of one symptom part, so the device under test has something to
 * treat. MatchCurve, Hit and Turn act on a single device's controls and wait until it can be used
 * again, so tests can chain calls. The maze test checks only the knob and the mounting and removal
 * of the patient.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DevicesBTests
{
    static GameDataManager Data => GameDataManager.Instance;
    /// <summary>
    /// The device selector of the main UI, which holds the device in use and the device cards.
    /// </summary>
    static DeviceSelector Selector => MainUIHandler.Instance.deviceSelector;

    // Anna in treatment, her symptoms all of the part the device T treats, shown anew on the bar.
    static PatientStats ToTreatment<T>(string symptoms, params System.Type[] equip) where T : Device
    {
        // The device under test is added to the devices equipped for the visit.
        var anna = Game.ToVisit(equip.Append(typeof(T)).ToArray());
        // The patient's possible symptom parts are replaced by one part, loaded by name from
        // SymptomParts in Resources.
        anna.possibleSymptomPartIndices = new List<int> { Data.allSymptomParts.list.IndexOf(Resources.Load<SymptomPartData>("SymptomParts/" + symptoms)) };
        // The cached part list is cleared and the distribution rerolled so the new symptoms come
        // only from that part.
        anna._possibleSymptomParts = null;
        anna.RerollSymptomDistribution();
        // Treatment is started through MainUIHandler, then three seconds pass before any device is
        // used.
        Game.Run("call MainUIHandler.StartTreatment", "wait 3");
        return anna;
    }

    static DeviceInfo Stats(Device device) => Data.GetDevice(device.data);

    // Sets both sliders to the curve shown as the task (or one notch off), and submits.
    static void MatchCurve(DeviceH_Blood blood, bool right = true)
    {
        // Waits for the controls and a short pause so a previous round is over before reading the
        // task.
        Game.WaitFor(() => blood.controls.interactable);
        Game.Run("wait 0.2");
        // An amplitude below 1 means the task curve is not fully shown yet, and its parameters
        // would not be final.
        Game.WaitFor(() => blood.taskCurve.GetFloat("_Amplitude") >= 1);
        // The shader's _Curve1 value, cast to int, is looked up in validValuesForCurve1, and its
        // index becomes the slider value.
        blood.slider1.value = System.Array.IndexOf(blood.validValuesForCurve1, (int)blood.taskCurve.GetFloat("_Curve1"));
        // A wrong answer adds 1 to the index, and modulo 6 wraps it, so index 5 becomes 0 and the
        // mismatch is always one notch.
        blood.slider2.value = (System.Array.IndexOf(blood.validValuesForCurve2, (int)blood.taskCurve.GetFloat("_Curve2")) + (right ? 0 : 1)) % 6;
        Game.Run("click bloodSubmit");
        // Returns only once the device's execution flow has finished, so the counts read next are
        // final.
        Game.WaitFor(() => !blood.isDoingExecutionFlow);
    }

    [Fact]
    public void BloodMatchingTheCurveRemovesTwoFeversAndAMismatchStresses()
    {
        var anna = ToTreatment<DeviceH_Blood>("Fever");
        var blood = Game.Choose<DeviceH_Blood>();

        MatchCurve(blood);
        // After a match every blood drop has moved right of x 50.
        Assert.All(blood.bloodDrops, d => Assert.True(d.transform.localPosition.x > 50));
        Assert.Equal(1, Stats(blood).numberOfSuccesses);
        // Success leaves one symptom point, waited on because the change takes time.
        Assert.True(Game.WaitFor(() => anna.symptomPoints == 1, 3));

        MatchCurve(blood, right: false);
        Assert.Equal(1, Stats(blood).numberOfFails);
        Assert.Equal(5, anna.healthPoints);
        Assert.Equal(1, anna.symptomPoints);
    }

    // Waits for a button of the kind asked for to pop up, and hits it.
    static void Hit(DeviceN_Nose nose, bool correct = true)
    {
        // The correct or the wrong pair of buttons, left and right, is chosen by the flag.
        var buttons = correct ? new[] { nose.correctLeftButton, nose.correctRightButton } : new[] { nose.wrongLeftButton, nose.wrongRightButton };
        // A button counts as shown only when it is active, interactable and its parent is the
        // panel one of the two flippers is showing.
        bool Shown(UIButton b) => b.gameObject.activeInHierarchy && b.interactable
            && (nose.leftButtonFlipper.currentPanel == b.transform.parent.gameObject || nose.rightButtonFlipper.currentPanel == b.transform.parent.gameObject);
        // Buttons pop up over time, so the wait is up to 20 seconds.
        Assert.True(Game.WaitFor(() => nose.controls.interactable && buttons.Any(Shown), 20));
        Game.Run("click " + buttons.First(Shown).name, "wait 0.1");
        // The press runs juice up its tube, one part lit at a time.
        Assert.Single(nose.leftTube.images.Concat(nose.rightTube.images), i => i.enabled);
        // Waits for the juice to finish before the next hit.
        Game.Run("wait 0.9");
    }

    [Fact]
    public void NoseThreeHitsRemoveTwoTwitchesAndAWrongButtonStartsOver()
    {
        var anna = ToTreatment<DeviceN_Nose>("Twitch");
        var nose = Game.Choose<DeviceN_Nose>();

        Hit(nose);
        Hit(nose);
        // Two hits light four lamps, and one hit after a restart lights two, so each hit lights
        // two.
        Assert.Equal(4, nose.pointLamps.Count(l => l.sprite == nose.lampOn));
        Hit(nose);
        Assert.True(Game.WaitFor(() => Stats(nose).numberOfSuccesses == 1, 3));
        Assert.True(Game.WaitFor(() => anna.symptomPoints == 1, 3));

        Game.Run("wait 3", "click leftCover");
        Hit(nose);
        // Only two lamps are lit, so the round after a success starts from zero.
        Assert.Equal(2, nose.pointLamps.Count(l => l.sprite == nose.lampOn));
        Hit(nose, correct: false);
        Assert.True(Game.WaitFor(() => Stats(nose).numberOfFails == 1, 3));
        // A wrong button puts out every lamp.
        Assert.True(Game.WaitFor(() => nose.pointLamps.All(l => l.sprite == nose.lampOff), 3));
        Assert.Equal(1, Stats(nose).numberOfSuccesses);
        Assert.Equal(5, anna.healthPoints);
    }

    [Fact]
    public void StressedOutWithTheNoseEquippedTheTreatmentGoesOnWithTheNose()
    {
        var anna = ToTreatment<DeviceH_Blood>("Fever", typeof(DeviceN_Nose));
        var blood = Game.Choose<DeviceH_Blood>();
        // One wrong match, one right, then up to five more wrong ones; the loop stops early if the
        // patient dies.
        MatchCurve(blood, right: false);
        MatchCurve(blood);
        for (int i = 0; i < 5 && anna.alive; i++)
            MatchCurve(blood, right: false);

        // Once the blood device can no longer be used, the selector is expected to switch to the
        // equipped nose on its own.
        Assert.True(Game.WaitFor(() => Selector.currentDevice is DeviceN_Nose, 10));
        var nose = (DeviceN_Nose)Selector.currentDevice;
        Assert.True(DeviceSelector.isInTreatment);
        Assert.False(MainUIHandler.Instance.resultScreen.open);

        Hit(nose);
        Hit(nose);
        Hit(nose);
        Assert.True(Game.WaitFor(() => Stats(nose).numberOfSuccesses == 1, 5));
        Game.Run("wait 3");
        // Health points are expected at 2 after the run of mismatches and the nose success.
        Assert.Equal(2, anna.healthPoints);
        Assert.True(DeviceSelector.isInTreatment);
        Assert.False(MainUIHandler.Instance.resultScreen.open);
        Assert.True(MainUIHandler.Instance.deviceCardsShutter.isOpen);
    }

    // Turns a knob as the player does: press on it, move the cursor to the step, release.
    static void Turn(UIKnob knob, int step)
    {
        // The cursor angle is 90 − 360 × step / steps degrees in radians, so with 8 steps, step 2
        // is 0 degrees and step 0 is 90.
        Game.Run("press " + knob.name, Game.MoveAround(knob, (90f - 360f * step / knob.steps) * Mathf.PI / 180f), "release", "wait 0.04");
    }

    [Fact]
    public void CupsAtTheFastestFlapPassAndWrongStepsFallBack()
    {
        var anna = ToTreatment<Device_Cups2>("Fog");
        var cups = Game.Choose<Device_Cups2>();
        Game.Run("wait 1");

        // Turning the first cup to step 1 and confirming is expected to fail and set that knob
        // back to step 0.
        Turn(cups.cupKnobs[0].knob, 1);
        Game.Run("click confirmButton");
        Assert.True(Game.WaitFor(() => Stats(cups).numberOfFails == 1, 3));
        Assert.True(Game.WaitFor(() => cups.controls.interactable, 3));
        Assert.Equal(0, cups.cupKnobs[0].knob.currentStep);
        Assert.Equal(5, anna.healthPoints);

        // Each cup flaps fastest with its knob on the hidden step.
        foreach (var cupKnob in cups.cupKnobs)
        {
            // Index 0 stays 0 in the array, so step 0 is only chosen if no other step has a higher
            // speed.
            var speeds = new float[cupKnob.knob.steps];
            for (int step = 1; step < speeds.Length; step++)
            {
                Turn(cupKnob.knob, step);
                speeds[step] = cupKnob.cup.flapSpeed;
            }
            // IndexOf returns the first step with the highest speed if several tie.
            Turn(cupKnob.knob, System.Array.IndexOf(speeds, speeds.Max()));
            // Lamps in the normal colour number the knob's step plus one, so step 3 shows four.
            Assert.Equal(cupKnob.knob.currentStep + 1, cupKnob.lamps.Count(l => l.color == cupKnob.normalLampColor));
        }
        Game.Run("click confirmButton");
        Assert.True(Game.WaitFor(() => Stats(cups).numberOfSuccesses == 1, 3));
        Assert.True(Game.WaitFor(() => !anna.hasSymptoms, 3));
    }

    // The maze's own rule, the ball rolling out under gravity, needs physics; what the knob and mount do does not.
    [Fact]
    public void MindMazeKnobSpinsTheMazeWithThePatientOnItAndRemovalPutsHerBack()
    {
        Game.ToTreatment(typeof(DeviceM_MindMaze));
        var maze = Game.Choose<DeviceM_MindMaze>();
        Game.Run("wait 1");
        // Mounting puts the patient under the maze mount in the hierarchy.
        Assert.Same(maze.mount.transform, Patient.Get().transform.parent);
        Assert.True(maze.ball.gameObject.activeSelf);

        Turn(maze.knob, 2);
        // Turning the knob to step 2 must set the first maze spinning.
        Assert.NotEqual(0, maze.mazes[0].angularVelocity);

        // Tipped 20 degrees back (as physics turns it), the maze and the patient turn the short way back to upright as it is taken off.
        maze.mazes.ForEach(m => m.transform.eulerAngles = new Vector3(0, 0, -20));
        // Pressing the card of the counting device begins the drag that takes the maze off.
        Game.Run("wait 0.1", "press " + Game.NameOf(Selector.GetComponentsInChildren<DeviceCard>().First(c => c.device is TreatmentD_CountingDevice)));
        // The wait ends either when the maze is off or when the mount goes past 20 degrees from
        // upright, which would mean it turned the long way round; the next line tells the two
        // apart.
        Assert.True(Game.WaitFor(() => !maze.gameObject.activeSelf || Mathf.Abs(Mathf.DeltaAngle(0, maze.mount.transform.eulerAngles.z)) > 20.01f));
        Assert.False(maze.gameObject.activeSelf);
        // The drag is finished at the origin so the counting device is selected.
        Game.Run("move 0 0", "release");
        Assert.True(Game.WaitFor(() => Selector.currentDevice is TreatmentD_CountingDevice));
        // Removal puts the patient back under the top-right TV's patient container.
        Assert.Same(MainUIHandler.Instance.topRightTV.patientContainer.transform, Patient.Get().transform.parent);
        Assert.False(maze.gameObject.activeSelf);
    }
}
