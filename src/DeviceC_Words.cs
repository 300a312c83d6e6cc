/*
 * Runs a word-search puzzle on a grid of letter Text objects. Each task hides one word in random
 * letters, placed either in a row or in a column. It then colours every letter by comparing a
 * per-letter target with one of two sliders. The mount callback and NextTask start each task:
 * SetUpNewTask fills the grid, and Update recolours it every frame. DeleteWord reveals the answer,
 * hides the word's letters, records success only when the word was meant to be removed, and then
 * starts the next task. The mount's height also drifts with a random offset and the slider sum.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeviceC_Words : Device
{
    private static char[] chineseCharacters;

    /// <summary>
    /// Only copied into chineseCharacters by Start, and only when the language is zh.
    /// </summary>
    private static string chineseCharactersString = "滋覆役秒踏巩摸荡辅惜柜肖颗搏氏姑弄姜君舒兑宇割哲摘钦逃漠忆敌宿啊凌耀闯阅贪赤汪悲抑瓷冯厉粗菲琴堡斌掘稀衰驾雕牢氛驱妥悄郎巡臣羽灰癌颖姆漏袭贤鸟暗茂孤惩榜袁桌卓傅剑堆兆狠轰拳妹绒裂潘兄洽叹涵贿侯岚熊绪阁尾碑尖腿涂栽坝犹铸肩闪诱辩芬睡奠伏妙乙绸廷夕恒梯赁霞攀枝译描湘磁吕硕爸肝峻葡衷搭唤薪挺逝狗蔡宴蓬撞铝牲舰胁崛桃斜丧烂屏砖墓详逾函跌抚插戈凉啤脉滥赋柏堤腰泊寺尘蒂削仙踪冻汤睛艳荐劫框廊惑页拼堪携丈乳挪谱舶埔遥菌塘氧晶洒株颜虹岳胸忍甜匹瞩懈爷丛莲叙鸿逢抬嘴弘炒喷吊窝衔吹霸仔垦胎慎脏歧疏悠慕漂杆萍舟吐玲凯戒盼偶盆慨弊箭茅衫罐串辐腹钩碰昂酬晰姿彼锻飘嫁竣缝蹈悬紫浅缆喊昔驰湿剪侦坑姚魏扑挣焕皆狂泡骤堵膜禽锐芝帽擅沪晤婆埋劝碗玛顷鸭娃豫匆魂哭庞亭屡逼尺撒鹿讼弥坊碎缔霍壤萄铃稍丘肿烦苹庙雇汛孝辰吞汰怨酿耶咱欺丢琼棚披渴屈弗疲帕昭盒仰萧牺撑抛鼠纱翼兹骑糊契铭淘顽撰乒淑妆窑柔姻苍谨卿灿栋敲窃菊郁催眉邱揽鼎韦肤娜俏呀";

    private static System.Random _random = new System.Random();
    
    public Image cable;
    public AudioSource searchAudio;
    public AnimationCurve searchAudioVolumeFallOff;
    private float timeOfLastSearch;

    public AudioInfo deletionAudio;
    public Image display;
    public UIButton deletionButton;
    public UIButton nextButton;
    public GameObject letterPrefab;
    public Color color1;
    public Color color2;
    [Range(3,18)]
    public int scaleFactor;
    public float extraScaleY;
    [Range(0,1)]
    public float scrollSpeed;
    [Range(0,0.1f)]
    public float flickerAmount;

    public Slider slider1;
    private float correctValue1;
    private float startValue1;
    public Slider slider2;
    private float correctValue2;
    private float startValue2;

    [System.Serializable]
    public class ColorPairs
    {
        public Color start;
        public Color end;

        public ColorPairs(Color start, Color end)
        {
            this.start = start;
            this.end = end;
        }
    }

    /// <summary>
    /// Colour pairs for filler letters and for the hidden word's letters. Each letter is lerped
    /// from end to start by UpdateColors.
    /// </summary>
    private List<ColorPairs> wrongColors = new List<ColorPairs>();
    private List<ColorPairs> correctColors = new List<ColorPairs>();

    private List<GameObject> letters = new List<GameObject>();
    private List<GameObject> letterGroup1 = new List<GameObject>();
    private List<GameObject> letterGroup2 = new List<GameObject>();
    /// <summary>
    /// Holds letterGroup1 and letterGroup2. Each letter is assigned to one group, and that choice
    /// decides which slider target it gets.
    /// </summary>
    private List<List<GameObject>> letterGroups = new List<List<GameObject>>();

    [Range(0,1)]
    float colorCorrectionForce = 1.0f;

    private GameObject someTopLetter;
    private bool currentWordShouldBeRemoved;

    /// <summary>
    /// targetMountAdjust is redrawn each task. currentMountAdjust eases toward it in
    /// UpdateMountPosition.
    /// </summary>
    private float targetMountAdjust;
    private float currentMountAdjust;

    void Start()
    {
        cable.fillAmount = 0;
        extraScaleY = LocalizedFontHandler.IsHighRessLanguage ? 1.0f : 1.2f;
        
        if(LocalizedDictionary.currentLanguageID == "zh")
        {
            // Must run before the first GetRandomLetter call in zh, since the static array is
            // otherwise unset.
            chineseCharacters = chineseCharactersString.ToCharArray();
        }

        GeneratieColorData();
        AddLetters();
    }
    
    public void OnSearch()
    {
        timeOfLastSearch = Time.time;
    }

    void OnEnable()
    {
        infoScreen.SetActive(true);
        GameDataManager.Instance.SetTimePaused(false);
        controls.interactable = false;
        // NextTask runs as the mount callback, so the first task starts once mounting completes.
        mount.MountToPatient(0.5f, NextTask);
        
        this.Tween(
            p => { cable.fillAmount = p * .75f; }, .5f, .2f);
    }
    
    public override void OnDeviceRemoved()
    {
        infoScreen.SetActive(false);
        foreach(var letter in letters)
            letter.SetActive(false);
        
        controls.interactable = false;

        deletionButton.overrideSprite = null;
        
        gameObject.SetActive(false);
        cable.fillAmount = 0;
    }
    
    void GeneratieColorData()
    {
        var colorFrom = new Color(color1.r, color1.g, color1.b, 0);
        
        var wrong1 = new ColorPairs(colorFrom, color1);
        var wrong2 = new ColorPairs(colorFrom, color2);
        var wrong3 = new ColorPairs(color2, color1);
        
        wrongColors.Add(wrong1);
        wrongColors.Add(wrong1);
        wrongColors.Add(wrong3);
        
        correctColors.Add(wrong2);
    }

    void AddLetters()
    {
        letterGroups.Add(letterGroup1);
        letterGroups.Add(letterGroup2);

        if(LocalizedFontHandler.IsHighRessLanguage)
            scaleFactor += 4;
        
        // Grid size is the display size divided by the cell size. For example, a width of 300 with
        // scaleFactor 10 gives 30 letters per row.
        int numPerRow = (int)(display.rectTransform.rect.width / scaleFactor);
        int numPerCol = (int)(display.rectTransform.rect.height / scaleFactor);
        for(int i = 0; i < numPerCol; i++)
        {
            for(int j = 0; j < numPerRow; j++)
            {
                GameObject letter = Instantiate(letterPrefab, display.transform);

                if (LocalizedFontHandler.IsHighRessLanguage)
                {
                    var letterText = letter.GetComponent<Text>();
                    letterText.font = MainUIHandler.Instance.highRessTextFont;
                    letterText.fontSize = 11;
                }
                // The grid is built row by row, so index = row * numPerRow + column. Rows go
                // downward, spaced scaleFactor * extraScaleY apart.
                letter.transform.localPosition = new Vector2(scaleFactor * j, scaleFactor * extraScaleY * -i);
                if(LocalizedFontHandler.IsHighRessLanguage)
                    letter.transform.localPosition += new Vector3(2, 0, 0);
                letters.Add(letter);
            }
        }

        someTopLetter = letters[0];
    }

    public void DeleteWord()
    {
        StartCoroutine(DoDeletionFlow());
    }

    IEnumerator DoDeletionFlow()
    {
        // The steps below run in sequence: lock the controls, tween colorCorrectionForce to 1 so
        // the word shows in its end colours, hide the word's letters, record stats, then start the
        // next task.
        OnExecutionFlowStarted();
        
        deletionButton.interactable = false;
        deletionButton.overrideSprite = deletionButton.pressedSprite;
        controls.interactable = false;
        yield return new WaitForSeconds(0.15f);
        deletionAudio.Play(1, 1);
        yield return this.Tween(p => { colorCorrectionForce = p; }, 0.25f, 0, AnimationCurve.EaseInOut(0, 0, 1, 1));
        yield return new WaitForSeconds(0.25f);
        yield return StartCoroutine(HideCorrectLetters());
        yield return new WaitForSeconds(0.25f);
        // A deletion counts as a success only when the current word belonged to the removable
        // list.
        if(currentWordShouldBeRemoved)
        {
            AddSuccesStats();
            this.Invoke(() => AudioHandler.Instance.completed.Play(1, 1), 2.0f);
        }
        else
        {
            AddFailStats();
        }
        yield return new WaitForSeconds(0.5f);
        deletionButton.overrideSprite = null;
        // The delay is longer after a success, so the completed sound queued two seconds earlier
        // can play.
        yield return new WaitForSeconds(currentWordShouldBeRemoved ? 1.5f : 1.0f);
        NextTask();
    }
    
    IEnumerator HideCorrectLetters()
    {
        // Letters are hidden in grid order, 0.05 seconds apart.
        foreach(var letter in letters)
        {
            if(letter.GetComponent<WordPuzzleLetter>().correct)
            {
                letter.SetActive(false);
                yield return new WaitForSeconds(0.05f);
            }
        }
    }

    /// <summary>
    /// Hides the letters, sets up a new text and randomizes colours
    /// </summary>
    public void NextTask()
    {
        if (!gameObject.activeInHierarchy) return;
        // Both guards drop the request silently, so no new task starts while inactive or
        // disallowed.
        if (!data.AllowedWithCurrentSymptoms()) return;

        // Stops any earlier flow so two setups never overlap on the same letters.
        if (nextTaskRoutine != null)
            StopCoroutine(nextTaskRoutine);
        nextTaskRoutine = StartCoroutine(DoNextTaskFlow());
    }

    private Coroutine nextTaskRoutine;
    private IEnumerator DoNextTaskFlow()
    {
        
        var target = UnityEngine.Random.Range(-8.0f, 8.0f);
        // Redraws until the new offset differs from the previous one by at least 5. For example,
        // after 2 a draw of 5 is rejected and 7.5 is kept.
        while (Mathf.Abs(target - targetMountAdjust) < 5.0f)
        {
            target = UnityEngine.Random.Range(-8.0f, 8.0f);
        }

        targetMountAdjust = target;
        
        controls.interactable = false;
        
        foreach(var letter in letters)
            letter.SetActive(false);
        
        yield return new WaitForSeconds(0.25f);
        
        SetUpNewTask();
        
        controls.interactable = true;
        
        // The delete button enables half a second after the sliders.
        this.Invoke(() => deletionButton.interactable = true, 0.5f);
        
        var copy = new List<GameObject>(letters);

        // Reveals letters in random order. It pauses a frame with probability 2/sqrt(remaining):
        // about 0.1 with 400 left, and always once four or fewer remain.
        while(copy.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, copy.Count);
            copy[index].SetActive(true);
            copy.RemoveAt(index);

            if(UnityEngine.Random.value < 2 / Mathf.Pow(copy.Count, 0.5f))
                yield return new WaitForSeconds(0.001f);
        }
    }

    void SetUpNewTask() 
    {
        int numPreviousSuccesses = NumberOfCorrectUses();
        // Resetting the force to 0 hands colour control back to the sliders for the new task.
        colorCorrectionForce = 0.0f;
        letterGroup1.Clear();
        letterGroup2.Clear();

        int numPerRow = (int)(display.rectTransform.rect.width / scaleFactor);
        // Rows are counted with extraScaleY to match the row spacing used in AddLetters.
        int numPerCol = (int)(display.rectTransform.rect.height / (scaleFactor * extraScaleY));
        
        foreach(var letter in letters)
        {
            letter.GetComponent<Text>().text = GetRandomLetter().ToString().ToUpper();
            var puzzleLetter = letter.GetComponent<WordPuzzleLetter>();
            puzzleLetter.correct = false;
            puzzleLetter.colors = wrongColors[UnityEngine.Random.Range(0, wrongColors.Count)];
        }
        
        // The first two tasks alternate: the word is removable after zero successes, then the
        // previous answer is flipped.
        if(numPreviousSuccesses < 2)
        {
            switch (numPreviousSuccesses)
            {
                case 0:
                    currentWordShouldBeRemoved = true;
                    break;
                case 1:
                    currentWordShouldBeRemoved = !currentWordShouldBeRemoved;
                    break;
            }
        }
        else
        {
            // If neither slider moved since the last task, and there has been a success since the
            // device was added, a removable word has a 0.333 chance.
            if (startValue1 == slider1.value && startValue2 == slider2.value && numberOfSuccessesSinceDeviceAdded > 0)
            {
                currentWordShouldBeRemoved = UnityEngine.Random.value < 0.333f;
            }
            else
            {
                // Otherwise a removable word has a 0.5 chance if the previous word was removable,
                // or 0.75 if it was not.
                currentWordShouldBeRemoved = UnityEngine.Random.value < (currentWordShouldBeRemoved ? 0.5f : 0.75f);
            }
            
        }
       
        startValue1 = slider1.value;
        startValue2 = slider2.value;
        
        string word = "";
        
        if(currentWordShouldBeRemoved)
        {
            word = Texts.Original.wordsThatShouldBeRemovedWithWordDevice.RandomElement().Translation();
        }
        else
        {
            word = Texts.Original.wordsThatShouldNotBeRemovedWithWordDevice.RandomElement().Translation();
        }

        // The word goes in a row 25% of the time, and always when it is longer than 8 characters.
        if(UnityEngine.Random.value < 0.25f || word.Length > 8)
        {
            int startHeight = UnityEngine.Random.Range(0, numPerCol - 3);
            // The start column is drawn from [0, numPerRow - length], so the word stays inside one
            // row. For example, 30 columns and a 5-letter word give starts 0 to 25.
            int startWidth  = UnityEngine.Random.Range(0, numPerRow - word.Length + 1);
            
            for(int i = 0; i < word.Length; i++)
            {
                letters[i + startHeight * numPerRow + startWidth].GetComponent<Text>().text = word[i].ToString();
                letters[i + startHeight * numPerRow + startWidth].GetComponent<WordPuzzleLetter>().correct = true;
                letters[i + startHeight * numPerRow + startWidth].GetComponent<WordPuzzleLetter>().colors = correctColors[UnityEngine.Random.Range(0, correctColors.Count)];
            }
        }
        else
        {
            // Vertical placement: one column, with consecutive rows at a stride of numPerRow.
            int startWidth  = UnityEngine.Random.Range(0, numPerRow);
            int startHeight = UnityEngine.Random.Range(
                0, 
                numPerCol - word.Length 
                    - ((startWidth <= 3 || startWidth >= numPerRow - 3) ? -1 : 2)
                );
            for(int i = 0; i < word.Length; i++)
            {
                letters[(i + startHeight) * numPerRow + startWidth].GetComponent<Text>().text = word[i].ToString();
                letters[(i + startHeight) * numPerRow + startWidth].GetComponent<WordPuzzleLetter>().correct = true;
                letters[(i + startHeight) * numPerRow + startWidth].GetComponent<WordPuzzleLetter>().colors = correctColors[UnityEngine.Random.Range(0, correctColors.Count)];
            }
        }

        if(numPreviousSuccesses >= 2)
        {
            // After two successes, each slider target is redrawn until it lies at least 0.2 from
            // that slider's current value.
            do
            {
                correctValue1 = UnityEngine.Random.value;
                correctValue2 = UnityEngine.Random.value;
            }
            while(
                Mathf.Abs(correctValue1 - slider1.value) < 0.2f
                || Mathf.Abs(correctValue2 - slider2.value) < 0.2f
            );
        }
        else
        {
            // Before that, both targets share one value that alternates by half a turn each task:
            // 0 → 0.5 → 0.
            correctValue1 = correctValue2 = (correctValue1 + 0.5f) % 1f;
        }

        for(int i = 0; i < letters.Count; i++)
        {
            int index = UnityEngine.Random.Range(0, letterGroups.Count);
            letters[i].GetComponent<WordPuzzleLetter>().secretLocation = index == 0 ? correctValue1 : correctValue2;
            letterGroups[index].Add(letters[i]);
            letters[i].GetComponent<WordPuzzleLetter>().period = UnityEngine.Random.Range(1.0f, 4.0f);
        }
        // Applies the new colours at once, before DoNextTaskFlow reveals the letters.
        Update();
    }

    public static char GetRandomLetter()
    {
        // Works only after Start has filled chineseCharacters for zh.
        if (LocalizedDictionary.currentLanguageID == "zh")
        {
            return chineseCharacters.RandomElement();
        }

        if(LocalizedDictionary.currentLanguageID == "ru")
        {
            var offset = _random.Next(0, 32);
            // offset ranges 0..31, giving codes 0x0430 to 0x044F.
            return (char)(0x0430  + offset);
        }
        
        int index = _random.Next(0, 26);
        // Lowercase a–z; SetUpNewTask uppercases the result.
        return (char)(97 + index);
    }

    private void FixedUpdate()
    {
        UpdateMountPosition();
    }

    private void UpdateMountPosition()
    {
        if (mount.isMounted)
        {
            // Each fixed step closes 5% of the remaining gap to targetMountAdjust.
            currentMountAdjust = Mathf.Lerp(currentMountAdjust, targetMountAdjust, 0.05f);
            // For example, with both sliders at 0.5 the slider term is 0, so the mount sits at
            // correctPosition.y plus the eased offset.
            float target = mount.correctPosition.y + currentMountAdjust + (slider1.value + slider2.value - 1f) * 4.0f;
            mount.transform.localPosition =
                new Vector3(mount.transform.localPosition.x, target, mount.transform.localPosition.z);
        }
    }

    void Update()
    {
        // For the first two uses, both groups get the same value. It grows with the imbalance
        // between the sliders: 0.2 and 0.6 give (1.5 × 0.4)² = 0.36.
        if(NumberOfCorrectUses() < 2)
        {
            float balanceOff = Mathf.Abs(1.5f * (slider2.value / slider2.maxValue - slider1.value / slider1.maxValue));
            balanceOff *= balanceOff;
            UpdateColors(letterGroup1, balanceOff);
            UpdateColors(letterGroup2, balanceOff);
        }
        else
        {
            UpdateColors(letterGroup1, slider1.value / slider1.maxValue);
            UpdateColors(letterGroup2, slider2.value / slider2.maxValue);
        }

        UpdateLetterPositions();
        UpdateSearchAudioVolume();
    }

    void UpdateSearchAudioVolume()
    {
        // Volume follows the curve over the seconds since OnSearch, scaled to at most 0.075 times
        // the curve value.
        searchAudio.volume = 0.075f * searchAudioVolumeFallOff.Evaluate(Time.time - timeOfLastSearch);
    }

    void UpdateColors(List<GameObject> letters, float slider)
    {
        foreach(var letter in letters)
        {
            var puzzleLetter = letter.GetComponent<WordPuzzleLetter>();
            // The distance from the slider to the letter's target drives a sin² wave, so each
            // letter's colour cycles at its own period as the slider moves.
            float value = Mathf.Abs(puzzleLetter.secretLocation - slider);
            // Word letters flicker a quarter as much as filler letters (0.5 versus 2 times
            // flickerAmount).
            float flicker = UnityEngine.Random.Range(-flickerAmount, flickerAmount) * (puzzleLetter.correct ? 0.5f : 2f);
            value = Sin2(value * puzzleLetter.period) + flicker;
            value *= (1f - colorCorrectionForce);
            // A value of 0 gives colors.end, which every letter shows when the slider matches its
            // target or the force reaches 1.
            letter.GetComponent<Text>().color = Color.Lerp(puzzleLetter.colors.end, puzzleLetter.colors.start, value);
        }
    }

    void UpdateLetterPositions()
    {
        if(!someTopLetter)
            return;
    }

    float Sin2(float input)
    {
        return Mathf.Pow(Mathf.Sin(input), 2);
    }

    public override void OnTreatmentEnded()
    {
        // Stopping coroutines also cancels any deletion or next-task flow that is still running.
        StopAllCoroutines();
        deletionButton.overrideSprite = null;
    }
    
    public override void Decouple()
    {
        base.Decouple();
        
        var currentTubesFill = cable.fillAmount;
        
        // Empties the cable from whatever fill it had when decoupled.
        this.Tween(p => { cable.fillAmount = Mathf.Lerp(currentTubesFill, 0f, p); }, .3f, 0f);
    }
}
