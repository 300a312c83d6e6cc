/*
 * Runs a symbol-matching puzzle: a hidden symbol of three random text parts is revealed one part
 * at a time through an x-ray slider. The player picks the matching option with a slider or an
 * eight-position knob. Each round, NextTask builds the symbol and decoy options, refreshes the
 * chosen-symbol display and starts a short blackout. SubmitChoice colours the camera background
 * green or red, locks the controls and starts the next round.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class XRayDevice : MonoBehaviour
{
    public Slider xRaySlider;
    public Text xRaySymbolDisplay;
    public Image xRayBG;
    public Color xRayBGColor1;
    public Color xRayBGColor2;
    public Color xRayBGColor3;
    public Color xRaySymbolColor1;
    public Color xRaySymbolColor2;
    public Color xRaySymbolColor3;

    public bool useKnob;
    public Slider choiceSlider;
    public GameObject sliderContainer;
    public Knob choiceKnob;
    public GameObject knobContainer;
    public Text chosenSymbolTopDisplay;
    public Text chosenSymbolMiddleDisplay;
    public Text chosenSymbolBottomDisplay;

    public Text[] coiceSymbolTops;
    public Text[] coiceSymbolMiddles;
    public Text[] coiceSymbolBottoms;

    /// <summary>
    /// Options and the answer are compared by reference when a choice is submitted; AreEqual
    /// compares the part strings instead.
    /// </summary>
    class SymbolParts
    {
        public string top;
        public string middle;
        public string bottom;
    }

    SymbolParts correctSymbol;
    SymbolParts[] symbolOptions;

    float timeOfLastXRayLevelChange;
    /// <summary>
    /// Seconds the x-ray view stays black after the level changes.
    /// </summary>
    float xRaySpeed = 0.5f;

    string[] symbolPartsTop = new string[] {
        "^", 
        "¨",
        "*",
        "`´",
        "\'"
    };

    string[] symbolPartsMiddle = new string[] {
        "o",
        "+",
        "~",
        "-",
        "--",
    };

    string[] symbolPartsBottom = new string[] {
        "_",
        "..",
        ".,",
        ",,",
        ",."
    };

    void Start()
    {
        if(useKnob)
        {
            sliderContainer.SetActive(false);
            knobContainer.SetActive(true);
        }
        else
        {
            sliderContainer.SetActive(true);
            knobContainer.SetActive(false);
        }
        NextTask();
    }

    private void NextTask()
    {
        GetComponent<CanvasGroup>().interactable = true;
        CreateTextSymbols();
        ChangeSymbol();
        SetXRayLevel();
    }

    void CreateTextSymbols()
    {
        correctSymbol = new SymbolParts();
        correctSymbol.top = GetRandom(symbolPartsTop);
        correctSymbol.middle = GetRandom(symbolPartsMiddle);
        correctSymbol.bottom = GetRandom(symbolPartsBottom);

        // The knob always offers 8 options; the slider offers one per whole value from 0 to
        // maxValue, so maxValue 4 gives 5.
        int count = useKnob ? 8 : ((int)choiceSlider.maxValue + 1);
        symbolOptions = new SymbolParts[count];

        for (int i = 0; i < symbolOptions.Length; i++)
        {
            var part = new SymbolParts();
            // A fresh SymbolParts has null parts, which match nothing, so the loop runs at least
            // once. It rerolls until the decoy shares at least one part with the answer but not
            // all three.
            while (AreEqual(part, correctSymbol) || !AreSimilar(part, correctSymbol))
            {
                part.top = GetRandom(symbolPartsTop);
                part.middle = GetRandom(symbolPartsMiddle);
                part.bottom = GetRandom(symbolPartsBottom);
            }
            symbolOptions[i] = part;
        }

        int indexOfCorrectChoice = UnityEngine.Random.Range(0, symbolOptions.Length);

        // One decoy slot is overwritten with the answer instance itself, which the reference check
        // in SubmitChoice depends on.
        symbolOptions[indexOfCorrectChoice] = correctSymbol;

        if (useKnob)
        {
            // Knob mode shows every option at once, so the three display arrays need at least as
            // many entries as options.
            for (int i = 0; i < symbolOptions.Length; i++)
            {
                coiceSymbolTops[i].text = symbolOptions[i].top;
                coiceSymbolMiddles[i].text = symbolOptions[i].middle;
                coiceSymbolBottoms[i].text = symbolOptions[i].bottom;
            }
        }

        Debug.Log($"indexOfCorrectChoice: {indexOfCorrectChoice}");
    }

    bool AreSimilar(SymbolParts t1, SymbolParts t2)
    {
        return t1.top == t2.top || t1.middle == t2.middle || t1.bottom == t2.bottom;
    }

    bool AreEqual(SymbolParts t1, SymbolParts t2)
    {
        return t1.top == t2.top && t1.middle == t2.middle && t1.bottom == t2.bottom;
    }

    /// <summary>
    /// Counts matching parts, 0 to 3, so a higher value means more alike.
    /// </summary>
    int Difference(SymbolParts t1, SymbolParts t2)
    {
        int diff = 0;
        if (t1.top == t2.top) { diff++; }
        if (t1.middle == t2.middle) { diff++; }
        if (t1.bottom == t2.bottom) { diff++; }

        return diff;
    }

    void Update()
    {
        // For xRaySpeed seconds after SetXRayLevel the view is blanked; after that, the revealed
        // part is redrawn every frame.
        if(Time.time - timeOfLastXRayLevelChange < xRaySpeed)
        {
            xRaySymbolDisplay.text = "";
            xRayBG.color = Color.black;
        }
        else
        {
            SetCurrentXRaySymbolVisible();
        }
    }


    public void ChangeSymbol()
    {
        // Only slider mode shows the selected option in the chosen-symbol display; knob mode
        // already shows all options.
        if(!useKnob)
            DisplayChosenSymbol(symbolOptions[(int)choiceSlider.value]);
    }

    public void SetXRayLevel()
    {
        timeOfLastXRayLevelChange = Time.time;
    }

    void SetCurrentXRaySymbolVisible()
    {
        // Slider value 0 reveals the bottom part, 1 the middle, 2 the top, each with its own
        // colour pair; any other value leaves the display as it was.
        switch((int)xRaySlider.value) 
        {
            case 0:
            xRaySymbolDisplay.text = correctSymbol.bottom;
            xRayBG.color = xRayBGColor1;
            xRaySymbolDisplay.color = xRaySymbolColor1;
            break;
            case 1:
            xRaySymbolDisplay.text = correctSymbol.middle;
            xRayBG.color = xRayBGColor2;
            xRaySymbolDisplay.color = xRaySymbolColor2;
            break;
            case 2:
            xRaySymbolDisplay.text = correctSymbol.top;
            xRayBG.color = xRayBGColor3;
            xRaySymbolDisplay.color = xRaySymbolColor3;
            break;
            default:
            break;
        }
    }

    void DisplayChosenSymbol(SymbolParts info)
    {
        chosenSymbolTopDisplay.text = info.top;
        chosenSymbolMiddleDisplay.text = info.middle;
        chosenSymbolBottomDisplay.text = info.bottom;
    }

    public void SubmitChoice()
    {
        int choice = useKnob ? choiceKnob.knobValue : (int)choiceSlider.value;

        var camera = FindObjectOfType<Camera>();
        // True only for the slot holding the answer instance.
        if (symbolOptions[choice] == correctSymbol)
        {
            camera.backgroundColor = Color.green;
        }
        else
        {
            camera.backgroundColor = Color.red;
        }

        GetComponent<CanvasGroup>().interactable = false;
        // Controls stay locked until NextTask, passed to Invoke with 2f, re-enables the canvas
        // group and builds a new puzzle.
        this.Invoke(NextTask, 2f);
    }

    public T GetRandom<T> (IList<T> collection)
    {
        // Random.Range with int bounds excludes the upper bound, so any index from 0 to Count-1
        // can be picked.
        return collection[Random.Range(0, collection.Count)];
    }
}
