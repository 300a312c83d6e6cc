/*
 * Drives the eye, mouth, words, ear and light treatment devices through their controls with
 * scripted Game commands, as a player would, and checks the success and fail counts in each
 * device's DeviceInfo and the patient's health points. Each treatment test reaches treatment with
 * Game.ToTreatment, takes the device with Game.Choose and its DeviceInfo from GameDataManager.
 * Helpers read what a device shows (Watch, Listen, Word, Order) and feed it back (Copy, Point,
 * Obey). A test does the right thing first, waits for the controls to be interactable again, then
 * makes one deliberate mistake. One test checks symptom parts on patients instead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DevicesATests
{
    /// <summary>
    /// Shortcut to the GameDataManager singleton, read fresh on each use.
    /// </summary>
    static GameDataManager Data => GameDataManager.Instance;

    // Watches the big eye: the symbol in the pupil each time it opens, until three are seen.
    static List<Sprite> Watch(DeviceA_Eye eye)
    {
        var seen = new List<Sprite>();
        // The lid's current state is the starting point, so a symbol already showing when watching
        // starts is not counted.
        bool closed = eye.eyeLid.enabled;
        Game.WaitFor(() =>
        {
            // A symbol counts only when the lid goes from enabled to disabled and the pupil shows
            // something other than the empty sprite, so each opening adds at most one entry.
            if (closed && !eye.eyeLid.enabled && eye.pupilSymbolDisplay.sprite != eye.empty)
                seen.Add(eye.pupilSymbolDisplay.sprite);
            closed = eye.eyeLid.enabled;
            // WaitFor polls this until it returns true, so the list ends with exactly three
            // symbols unless the wait gives up first.
            return seen.Count == 3;
        });
        return seen;
    }

    // Clicks each choice eye until it shows its symbol, then submits.
    static void Copy(DeviceA_Eye eye, params Sprite[] symbols)
    {
        for (int i = 0; i < 3; i++)
        {
            // Each choice eye is clicked at most three times and stops as soon as its display
            // matches the wanted symbol; the 0.2 s wait lets the display update before it is
            // checked again.
            for (int n = 0; n < 3 && eye.chosenPupilSymbolDisplays[i].sprite != symbols[i]; n++)
                Game.Run("click choiceEye" + (i + 1), "wait 0.2");
        }
        Game.Run("click eyeSubmit");
    }

    [Fact]
    public void EyeCopiedSymbolsTreatAndSwappedOnesFail()
    {
        var anna = Game.ToTreatment(typeof(DeviceA_Eye));
        var eye = Game.Choose<DeviceA_Eye>();
        var info = Data.GetDevice(eye.data);

        var seen = Watch(eye);
        // Copying the symbols in the order seen is expected to count one success.
        Copy(eye, seen[0], seen[1], seen[2]);
        Assert.True(Game.WaitFor(() => info.numberOfSuccesses == 1));
        // The controls lock while the device scores, so the next round waits for them before
        // watching again.
        Game.WaitFor(() => eye.controls.interactable);
        seen = Watch(eye);
        // The first two symbols are swapped, while the third stays in place, to get a wrong
        // answer.
        Copy(eye, seen[1], seen[0], seen[2]);

        Assert.True(Game.WaitFor(() => info.numberOfFails == 1));
        Assert.Equal(1, info.numberOfSuccesses);
        Assert.Equal(5, anna.healthPoints);
    }

    [Fact]
    public void FirstDeviceBuiltHasItsPartOnEachNewPatient()
    {
        Game.ToMapOfDayOne();
        var mouth = Data.DeviceInfo.First(d => d.data.name == nameof(DeviceB_Mouth));
        // Unlocking the mouth and setting money to 100 give the patient stats the state in which
        // the mouth counts as built.
        mouth.unlocked = true;
        Data.state.money = 100;
        // Patients whose symptom-part indices are null or empty have had none chosen yet; these
        // are the ones checked.
        var fresh = Data.PatientStats.Where(p => p.possibleSymptomPartIndices == null || p.possibleSymptomPartIndices.Count == 0).ToList();

        Assert.NotEmpty(fresh);
        // Every such patient must list the mouth's first worksWith part among its possible parts.
        Assert.All(fresh, p => Assert.Contains(mouth.data.worksWith[0], p.PossibleSymptomParts));
    }

    // Moves the mouse to where the knob points at the step, counted from the knob's rest angle.
    static string Point(UIKnob knob, float zero, int step)
    {
        // Angle in degrees is 90 plus the rest angle minus step × maxRotation / steps, then turned
        // into radians; if maxRotation were 180 with 6 steps and a rest angle of 0, step 2 would
        // give 90 − 60 = 30 degrees, about 0.52 rad.
        return Game.MoveAround(knob, (90 + zero - step * knob.maxRotation / (float)knob.steps) * Mathf.PI / 180f);
    }

    [Fact]
    public void MouthKnobTurnedSlowlyToTheEndTreatsAndAJumpFails()
    {
        var anna = Game.ToTreatment(typeof(DeviceB_Mouth));
        var mouth = Game.Choose<DeviceB_Mouth>();
        var info = Data.GetDevice(mouth.data);
        Game.Run("wait 0.5");

        // The rest angle is read before the press, since every target in Point is counted from it.
        float zero = mouth.knob.transform.eulerAngles.z;
        Game.Run("press mouthKnob");
        // Steps go one at a time from 1 to steps − 1, three seconds apart, and stop early once a
        // success is counted.
        for (int step = 1; step < mouth.knob.steps && info.numberOfSuccesses == 0; step++)
            Game.Run(Point(mouth.knob, zero, step), "wait 3");
        Game.Run("release");
        Assert.True(Game.WaitFor(() => info.numberOfSuccesses == 1));
        Game.WaitFor(() => mouth.controls.interactable);
        // The rest angle is read again because the knob may stand elsewhere after the first round.
        zero = mouth.knob.transform.eulerAngles.z;
        // Jumping straight to step 3 in one move, without the slow steps, must count as a fail and
        // show the warning colour on the first light.
        Game.Run("press mouthKnob", Point(mouth.knob, zero, 3));

        Assert.Equal(1, info.numberOfFails);
        Assert.Equal(mouth.warning, mouth.lights[0].color);
        Assert.Equal(5, anna.healthPoints);
    }

    static string Word(DeviceC_Words words)
    {
        // Joins the text of letters flagged correct, in child order; inactive letters are included
        // because of the true argument.
        return string.Concat(words.display.GetComponentsInChildren<WordPuzzleLetter>(true).Where(l => l.correct).Select(l => l.text.text));
    }

    [Fact]
    public void WordsDeletingABadWordTreatsAndDeletingAGoodOneFails()
    {
        var anna = Game.ToTreatment(typeof(DeviceC_Words));
        var words = Game.Choose<DeviceC_Words>();
        var info = Data.GetDevice(words.data);

        // The first word expected is DOOM; after the first deletion it is HOPE.
        Assert.Equal("DOOM", Word(words));
        // (1.5 × 0.47)² is the first target, 0.5: the word shows in the bright colour, the rest in the dark.
        Game.Run("call slider1.set_value 0.4714", "wait 0.1");
        Assert.All(words.display.GetComponentsInChildren<WordPuzzleLetter>(), l => Assert.True(l.text.color == (l.correct ? words.color2 : words.color1)));
        Game.Run("click deleteWord");
        Assert.True(Game.WaitFor(() => info.numberOfSuccesses == 1));
        // The deletion button is waited on as well as the controls, since a click on it before
        // then would not register.
        Game.WaitFor(() => words.controls.interactable && words.deletionButton.interactable);
        Assert.Equal("HOPE", Word(words));
        // Deleting the second word is expected to count as the fail.
        Game.Run("click deleteWord");

        Assert.True(Game.WaitFor(() => info.numberOfFails == 1));
        Assert.Equal(1, info.numberOfSuccesses);
        Assert.Equal(5, anna.healthPoints);
    }

    // Listens to one pass of the ear's rhythm: for each of the six notes, whether it is long.
    static List<bool> Listen(DeviceE_Ear ear)
    {
        var notes = new List<bool>();
        // The cue's starting state is taken first, so a note already lit when listening starts is
        // not counted.
        bool on = ear.visualRythmCue.enabled;
        Game.WaitFor(() =>
        {
            // A note is recorded on each rise of the cue from disabled to enabled, and it is long
            // when the cue shows the long sprite.
            if (!on && ear.visualRythmCue.enabled)
                notes.Add(ear.visualRythmCue.sprite == ear.visualRythmCueLong);
            on = ear.visualRythmCue.enabled;
            return notes.Count == 6;
        });
        return notes;
    }

    [Fact]
    public void EarRhythmCopiedOnTheTogglesTreatsAndAWrongOneFails()
    {
        var anna = Game.ToTreatment(typeof(DeviceE_Ear));
        var ear = Game.Choose<DeviceE_Ear>();
        var info = Data.GetDevice(ear.data);

        var notes = Listen(ear);
        // One rhythm pass is expected to have exactly two long notes among its six.
        Assert.Equal(2, notes.Count(n => n));
        for (int i = 0; i < 6; i++)
        {
            // Only the toggles for long notes are clicked, so earInput1 to earInput6 match notes 1
            // to 6.
            if (notes[i])
                Game.Run("click earInput" + (i + 1));
        }
        // While the ear scores, its locked toggles catch no click.
        Game.Run("click earSubmit", "wait 0.5", "click earInput1");
        // The toggle keeps its state from before, showing the click during scoring was ignored.
        Assert.Equal(notes[0], ear.inputs[0].IsOn);
        Assert.True(Game.WaitFor(() => info.numberOfSuccesses == 1));
        Game.WaitFor(() => ear.controls.interactable);
        // Submitting again straight away, without listening to the new pass, is expected to fail.
        Game.Run("click earSubmit");

        Assert.True(Game.WaitFor(() => info.numberOfFails == 1));
        Assert.Equal(1, info.numberOfSuccesses);
        Assert.Equal(5, anna.healthPoints);
    }

    // Reads the light's order once it is written out.
    static string Order(DeviceG_Light light)
    {
        // The order counts as written out only when the controls are usable and the text ends in
        // the empty colour tag.
        Game.WaitFor(() => light.controls.interactable && light.taskTextDisplay.text.EndsWith("<color=#00000000></color>"));
        // The order is the text before the first tag, with trailing spaces removed.
        return light.taskTextDisplay.text.Split('<')[0].TrimEnd();
    }

    // Does what the order says, with the control it names.
    static void Obey(DeviceG_Light light, string order)
    {
        // The last word without its final full stop gives the value for frequency, type and rhythm
        // orders.
        string x = order.Split(' ').Last().TrimEnd('.');
        // A match in the face button's task texts gives the index of the face to light; −1 means
        // the order is not a face order.
        int face = System.Array.IndexOf(light.setFaceButton.taskTexts.texts, order);
        if (order.StartsWith("Switch the power") || order.StartsWith("Flip"))
        {
            // A Flip order takes its flip count from the fifth space-separated word; a power order
            // flips once. Each flip sets the switch to 1 minus its value, so 0 becomes 1 and 1
            // becomes 0.
            for (int n = order.StartsWith("Flip") ? int.Parse(order.Split(' ')[4]) : 1; n > 0; n--)
                Game.Run("call powerSwitch.set_value " + (1 - light.powerSwitch.value));
        }
        else if (face >= 0)
        {
            // Task text index modulo 3 picks one of the three face lights; index 4 gives
            // faceLight2.
            Game.Run("click faceLight" + (face % 3 + 1));
        }
        else if (order.Contains("frequency"))
        {
            // The number may contain thousands separators; the slider is set to it divided by
            // DeviceG_Light.frequencyScalar, inside a press and release like a drag.
            Game.Run("press frequencySlider", "call frequencySlider.set_value " + int.Parse(x, System.Globalization.NumberStyles.AllowThousands) / DeviceG_Light.frequencyScalar, "release");
        }
        else if (order.Contains("type"))
        {
            // The position of the last word in that character list picks an entry of the table;
            // the entry's three low bits say which type buttons must be on. Entry 3, binary 011,
            // means buttons 1 and 2 on and 3 off.
            int type = new[] { 1, 2, 4, 3, 5, 6, 7 }["˥˦˧˨˩˪˫".IndexOf(x)];
            for (int i = 0; i < 3; i++)
            {
                // A button is clicked only when its state differs from its bit, so buttons already
                // right are left alone.
                if ((type >> i & 1) == 1 != light.typeButtons[i].IsOn)
                    Game.Run("click lightType" + (i + 1));
            }
        }
        else
        {
            // Any other order is taken as a rhythm step, pointed at with the knob's rest angle
            // taken as 0.
            Game.Run("press rythmKnob", Point(light.rythmKnob, 0, int.Parse(x)), "release");
        }
        Game.Run("wait 0.1");
    }

    [Fact]
    public void LightOrdersObeyedInTurnTreatAndAControlOutOfTurnFails()
    {
        var anna = Game.ToTreatment(typeof(DeviceG_Light));
        var light = Game.Choose<DeviceG_Light>();
        var info = Data.GetDevice(light.data);

        // The first order is always expected to be turning the power on.
        Assert.Equal("Switch the power on.", Order(light));
        // Moving the frequency slider before its turn must count as one fail and leave health
        // points at 5.
        Game.Run("call frequencySlider.set_value 2");
        Assert.Equal(1, info.numberOfFails);
        Assert.Equal(5, anna.healthPoints);
        // Three orders in a row are read and obeyed; Order waits for each new one to be written
        // out.
        for (int n = 0; n < 3; n++)
            Obey(light, Order(light));

        Assert.True(Game.WaitFor(() => info.numberOfSuccesses == 1));
        Assert.Equal(1, info.numberOfFails);

        // The lamps over the patient light a lit face button's part in the colour the type buttons make as a binary number (first and second: 3), dark with the power off.
        var lamps = (LightDeviceMount)light.mount;
        // Power on, face button 2 and type buttons 1 and 2 are set directly, without clicks.
        Game.Run("call powerSwitch.set_value 1");
        light.faceButtons[1].SetToggle(true);
        for (int i = 0; i < 3; i++)
            light.typeButtons[i].SetToggle(i < 2);
        Assert.True(Game.WaitFor(() => lamps.faceLights[1].enabled && lamps.faceLights[1].color == lamps.colors[3]));
        Game.Run("call powerSwitch.set_value 0", "wait 0.5");
        // With the power off, no face lamp may turn on within three seconds.
        Assert.False(Game.WaitFor(() => lamps.faceLights.Any(l => l.enabled), 3));
    }
}
