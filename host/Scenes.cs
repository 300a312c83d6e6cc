// The game's scenes, built the way the engine would load them: root objects of the game's own classes; SlotFiller blanks the rest.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// SceneManager calls the builder registered for a scene's name when that scene loads; the builders
/// add components and set their fields directly, or by reflection for private ones.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The scene Start loads, and the name its builder is registered under.
    /// </summary>
    public const string First = "LanguageSelection";

    /// <summary>
    /// Only records builders and SlotFiller tables; no object is made until Start loads a scene, so
    /// the tables are in place before any builder calls SlotFiller.FillObject.
    /// </summary>
    public static void Register()
    {
        SceneManager.RegisterScene(First, BuildLanguageSelection);
        SceneManager.RegisterScene("CompanyLogos", BuildCompanyLogos);
        SceneManager.RegisterScene("Treatment", BuildTreatment);
        // companions maps a component type to the types listed with it, and concrete maps
        // AudioDataBase to AudioData; SlotFiller reads both, not this class.
        SlotFiller.companions[typeof(Mouth)] = new[] { typeof(AudioSource), typeof(Image) };
        SlotFiller.companions[typeof(MindScannersMazeIntroElement)] = new[] { typeof(Image) };
        SlotFiller.concrete[typeof(AudioDataBase)] = typeof(AudioData);
        SlotFiller.companions[typeof(UIButton)] = new[] { typeof(Text) };
        SlotFiller.companions[typeof(CostButton)] = new[] { typeof(UIButton) };
        SlotFiller.companions[typeof(ResearchButton)] = new[] { typeof(UIButton) };
        SlotFiller.companions[typeof(ImageSequencer)] = new[] { typeof(Image) };
        // A colour the scene leaves blank draws its part untinted.
        SlotFiller.assets[typeof(ColorData)] = Resources.Load<ColorData>("Colors/White");
    }

    /// <summary>
    /// Must follow Register, since the scene is looked up by its registered name.
    /// </summary>
    public static void Start()
    {
        SceneManager.LoadScene(First);
    }

    static T Root<T>(string name) where T : Component
    {
        // Later builders reach these top-level objects by type with Object.FindObjectOfType, and
        // BuildLocalization reaches some by name.
        return new GameObject(name).AddComponent<T>();
    }

    static GameObject Child(Component parent, string name, bool active = true)
    {
        // The parent is set before the active flag, so a child made with active false sits hidden
        // under its parent from the start.
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        child.SetActive(active);
        return child;
    }

    // The sound effects' player, which every UIButton of a scene plays through.
    static void Audio()
    {
        // The source is added to the handler's own object and becomes the only entry of its
        // default list.
        var audio = Root<AudioHandler>("AudioHandler");
        audio.defaultAudioSource = new List<AudioSource> { audio.gameObject.AddComponent<AudioSource>() };
    }

    // The languages offered at the first launch and in the settings.
    static readonly (string code, string name)[] languages = { ("en", "English"), ("da", "Dansk"), ("de", "Deutsch"), ("fr", "Français"), ("zh", "中文"), ("ru", "Русский"), ("pl", "Polski") };

    /// <summary>
    /// The panel starts hidden; each language gets a button under it, named and labelled with the
    /// language's own name, whose click selects its code, so "Deutsch" calls SelectLanguage("de").
    /// The deconstructed code is a fresh variable each pass, so every lambda keeps its own.
    /// </summary>
    static void BuildLanguageSelection()
    {
        Audio();
        var selection = Root<PreGameLanguageSelection>("PreGameLanguageSelection");
        selection.selectionPanel = Child(selection, "selectionPanel", false);
        foreach (var (code, name) in languages)
            Button(selection.selectionPanel.transform, name, () => selection.SelectLanguage(code)).gameObject.AddComponent<Text>().text = name;
    }

    static void BuildCompanyLogos()
    {
        // The logo scene holds only a camera and the logo handler.
        Root<Camera>("Main Camera");
        Root<LogoIntroHandler>("LogoIntroHandler");
    }

    /// <summary>
    /// Resources.Load returns null for a path that does not exist.
    /// </summary>
    static T Load<T>(string path) where T : Object
    {
        return Resources.Load<T>(path);
    }

    static T Prefab<T>(string name) where T : Component
    {
        // Made with GameObject.CreateAsset rather than new GameObject, with an Image added before
        // T, and coloured at once from the colours table.
        var prefab = GameObject.CreateAsset(name);
        prefab.AddComponent<Image>();
        var part = prefab.AddComponent<T>();
        Colour(part);
        return part;
    }

    // The scene's colours: a slot that names its colour, and the second of two states (the first stays white, as a blank).
    static readonly (System.Type type, string field, string color)[] colours =
    {
        (typeof(MainUIHandler), "black", "Black"), (typeof(IntroHandler), "gameBlack", "Black"),
        (typeof(ResearchButton), "red", "Red"), (typeof(ResearchButton), "blue", "Blue"),
        (typeof(Clock), "warningColor", "Red"), (typeof(Clock), "blinkColor", "Yellow"),
        (typeof(CupKnob), "normalLampColor", "Green"), (typeof(CupKnob), "offLampColor", "Grey"),
        (typeof(CupKnob), "blinkOnLampColor", "Green"), (typeof(CupKnob), "blinkOffLampColor", "Grey"),
        (typeof(PatientCard), "colorOfInactiveSymbols", "Grey"), (typeof(DeviceCard), "lockedDeviceCardSymbol", "Grey"),
        (typeof(SymptomPoint), "iconColor", "Black"), (typeof(SymptomPoint), "disabledColor", "Grey"),
        (typeof(SymptomPoint), "disabledBorderColor", "Grey"), (typeof(SymptomPoint), "iceCubeColor", "Blue"),
        (typeof(SymptomPoint), "electricColor", "Yellow"), (typeof(SymptomPoint), "bombColor1", "Red"),
        (typeof(SymptomPoint), "bombColor2", "Yellow")
    };

    static void Colour(Component part)
    {
        // IsInstanceOfType matches subclasses too, and a part matching several rows gets each of
        // them: a CupKnob gets four lamp colours, Green, Grey, Green and Grey. A row naming a
        // field its type lacks would make Set throw.
        foreach (var (type, field, color) in colours)
        {
            if (type.IsInstanceOfType(part))
                Set(part, field, Load<ColorData>("Colors/" + color));
        }
    }

    // A click wired in the scene, as the engine keeps it with the button.
    static void Wire(UIButton button, System.Action onClick)
    {
        // SlotFiller.FillObject runs on the button before the click is added; Control also passes
        // through here when a button has no click.
        SlotFiller.FillObject(button);
        button.AddOnClickEvent(onClick);
    }

    static UIButton Button(Component parent, string name, System.Action onClick = null)
    {
        // The child is active; with no click given nothing is wired, and the caller sets any click
        // or label itself, as for the profile slots' buttons.
        var button = Child(parent, name).AddComponent<UIButton>();
        if (onClick != null)
            Wire(button, onClick);
        return button;
    }

    // A prefab's button wired in the scene to its own component, so that each copy calls its own.
    static UIButton WireOwn<T>(T prefab, System.Func<T, System.Action> onClick) where T : Component
    {
        // OwnClick keeps a function of a GameObject rather than a fixed action and looks T up on
        // the object that wakes, so the action is bound to that copy and not to the prefab.
        // OwnClick is added before the UIButton, which is returned for the caller's button field.
        prefab.gameObject.AddComponent<OwnClick>().onClick = copy => onClick(copy.GetComponent<T>());
        return prefab.gameObject.AddComponent<UIButton>();
    }

    class OwnClick : MonoBehaviour
    {
        internal System.Func<GameObject, System.Action> onClick;

        void Awake()
        {
            // Adds the click of the object that wakes, using the UIButton that WireOwn put beside
            // this component.
            GetComponent<UIButton>().AddOnClickEvent(onClick(gameObject));
        }
    }

    // A private serialized field, as the scene sets it.
    static void Set(object target, string field, object value)
    {
        // GetField searches the runtime type and its bases, but a private field declared in a base
        // class is not found that way; an unknown name returns null, and SetValue then throws
        // NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    // A pointer event wired in the scene through the object's EventTrigger.
    static void On(Component target, UnityEngine.EventSystems.EventTriggerType type, System.Action action)
    {
        // An existing EventTrigger is reused, so several events share one component; each call
        // appends a new entry, and the event data is ignored.
        var trigger = target.GetComponent<UnityEngine.EventSystems.EventTrigger>();
        if (!trigger)
            trigger = target.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        var entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = type };
        entry.callback.AddListener(_ => action());
        trigger.triggers.Add(entry);
    }

    static FaxHandler Fax(Component parent, string name)
    {
        // The fax gets a child letterHandler whose only letter type is a further child named
        // "letter".
        var fax = Child(parent, name).AddComponent<FaxHandler>();
        fax.letterHandler = Child(fax, "letterHandler").AddComponent<LetterHandler>();
        fax.letterHandler.letterTypes = new List<FaxLetter> { Child(fax.letterHandler, "letter").AddComponent<FaxLetter>() };
        return fax;
    }

    /// <summary>
    /// Each name is both a class looked up in the Game assembly and a path under Devices/ in
    /// Resources; this order becomes the order of DeviceSelector.devices.
    /// </summary>
    static readonly string[] devices =
    {
        "DeviceA_Eye", "DeviceB_Mouth", "DeviceC_Words", "DeviceE_Ear", "DeviceG_Light", "DeviceH_Blood",
        "DeviceM_MindMaze", "DeviceN_Nose", "Device_Cups2", "TreatmentD_CountingDevice", "DeviceT_Pendulum",
        "PersonalityA_SymbolSearch", "StressDeviceA_Heart", "KnowledgeHarvesterDevice", "DeviceConsumable"
    };

    // A draggable's drag events wired in the scene.
    static void Dragged(Draggable draggable)
    {
        // Start, each move and end of a drag go to the draggable's handlers through one
        // EventTrigger.
        On(draggable, UnityEngine.EventSystems.EventTriggerType.BeginDrag, draggable.OnDragStarted);
        On(draggable, UnityEngine.EventSystems.EventTriggerType.Drag, draggable.OnDrag);
        On(draggable, UnityEngine.EventSystems.EventTriggerType.EndDrag, draggable.OnDragEnded);
    }

    // Where the markers of the game data's locations (Home, Lighthouse, Market, Library, Bakery) stand on the map.
    static readonly Vector3[] places = { new Vector3(0, 0), new Vector3(-250, -150), new Vector3(-120, -60), new Vector3(180, 140), new Vector3(120, 80) };

    /// <summary>
    /// The main scene: its roots and their fields are made here, patients, devices and map
    /// included, before the Build steps at the end add the rest.
    /// </summary>
    static void BuildTreatment()
    {
        Root<Camera>("Main Camera");
        // The manager comes from a Resources prefab; Instantiate names a copy with a "(Clone)"
        // suffix, so the name is set back. Its patient, location and device lists feed the
        // patients, map markers and book pages below.
        var gameData = Object.Instantiate(Resources.Load("GameDataManager") as GameObject).GetComponent<GameDataManager>();
        gameData.name = "GameDataManager";
        Root<PatientManager>("PatientManager");
        Audio();
        Root<MusicHandler>("MusicHandler");

        var ui = Root<MainUIHandler>("MainUIHandler");
        ui.localizedTexts = Load<Texts>("Texts");
        ui.faxHandler = Fax(ui, "faxHandler");
        var start = Root<StartScreenHandler>("StartScreenHandler");
        start.settingsScreen = Child(start, "settingsScreen").AddComponent<SettingsScreen>();
        // Four peak colours, two green then two red.
        start.settingsScreen.peakColors = new List<Color> { Color.green, Color.green, Color.red, Color.red };
        Root<Clock>("Clock");
        var tv = Root<TopRightTV>("TopRightTV");
        Root<PatientMonitor>("PatientMonitor");
        var book = Root<BookController>("BookController");
        // tableOfContent is page 0; BuildExtras appends the chapter pages after it and links them
        // from it.
        book.pages = new List<GameObject> { Child(book, "tableOfContent") };
        book.turnPrevPage = Button(book, "turnPrevPage", book.TurnPrevPage);
        book.turnNextPage = Button(book, "turnNextPage", book.TurnNextPage);
        book.contentButtonInBack = Button(book, "contentButtonInBack", book.GoToTableOfContent);
        book.contentButtonInFront = Button(book, "contentButtonInFront", book.GoToTableOfContent);
        book.dutyPart1 = Load<TextData>("Book/Duty1");
        book.dutyPart2 = Load<TextData>("Book/Duty2");
        Root<ResearchScreen>("ResearchScreen");
        // DayOverview gets a card prefab, not a card; BuildDays gives the prefab its UIButton
        // later.
        Root<DayOverview>("DayOverview").dayCardPrefab = Prefab<DayCard>("DayCard").gameObject;
        Root<ResultScreen>("ResultScreen");
        Root<BottomRightButtonPanel>("BottomRightButtonPanel");
        Root<RadiophonePanel>("RadiophonePanel");
        ui.coffeeMachine = Child(ui, "CoffeeMachine").AddComponent<CoffeeMachine>();
        Root<OutroHandler>("OutroHandler");
        var alarm = Root<AlarmHandler>("AlarmHandler");
        alarm.lamp = Child(alarm, "lamp", false);
        // A Sprite made in code and named "lamp"; the lamp object itself starts hidden.
        alarm.lamp.AddComponent<Image>().sprite = new Sprite { name = "lamp" };

        var events = Root<EventHandler>("EventHandler");
        events.showTutorial = true;
        events.reserachTutorial = Load<EventData>("Events/Tutorial/ResearchTutorial");
        events.experimentTutorial = Load<EventData>("Events/Tutorial/ExperimentTutorial");
        events.symptomTutorial = Load<EventData>("Events/Tutorial/SymptomTutorial");
        events.dayBeforeWallDay = Load<EventData>("Events/DayBeforeWallDay");
        // BuildExtras later replaces this array, keeping Story first and adding Extras after it.
        events.eventPacks = new[] { Load<EventPack>("EventPacks/Story") };

        var intro = Root<IntroHandler>("IntroHandler");
        intro.moon = Child(intro, "moon").AddComponent<Image>();
        intro.moon.gameObject.AddComponent<UIButton>();
        intro.difficulties = Child(intro, "difficulties").AddComponent<CanvasGroup>();
        // The difficulty group starts non-interactable, and each difficulty button below is tied
        // to it through its canvasGroup.
        intro.difficulties.interactable = false;
        // Difficulty d takes button name d + 1, so -1 is "easyButton", 0 "normalButton" and 1
        // "hardButton"; the foreach variable is fresh each pass, so each click passes its own
        // value to ChooseDifficulty.
        foreach (int difficulty in new[] { -1, 0, 1 })
            Button(intro.difficulties, new[] { "easyButton", "normalButton", "hardButton" }[difficulty + 1], () => intro.ChooseDifficulty(difficulty)).canvasGroup = intro.difficulties;
        // One fax object serves as the intro's fax, as its storyIntroObject and, through its
        // letterHandler, as its introLetterHandler.
        intro.fax = Fax(intro, "storyIntroObject");
        intro.storyIntroObject = intro.fax.gameObject;
        intro.introLetterHandler = intro.fax.letterHandler;
        intro.introLetterData = Load<EventData>("Events/IntroLetter");
        intro.introFaxData = Load<EventData>("Events/IntroFax");
        Root<InputHandler>("InputHandler");

        var selector = Root<DeviceSelector>("DeviceSelector");
        // Device and consumable cards are both DeviceCard prefabs; BuildTreatmentDevices gives
        // them their buttons and parts.
        selector.deviceCardPrefab = Prefab<DeviceCard>("DeviceCard").gameObject;
        selector.consumableCardPrefab = Prefab<DeviceCard>("ConsumableCard").gameObject;
        selector.devices = new List<Device>();
        foreach (string name in devices)
        {
            // Type.GetType with ", Game" resolves the class by its simple name in that assembly;
            // the object starts hidden and is cast to Device, so every name in devices must be a
            // Device class.
            var device = (Device)Child(selector, name, false).AddComponent(System.Type.GetType(name + ", Game"));
            device.data = Load<DeviceData>("Devices/" + name);
            selector.devices.Add(device);
        }

        // The patients, then the characters that events show, in the container the TV shows and hides; one whose data is named for a class carries that class.
        tv.patientContainer = Child(tv, "patientContainer");
        var characters = new[] { "Daughter", "MonaTheMole", "BorisTheRepairMan", "RasmussenNewsAnchor", "ZX_81", "PatientWithAlternative" };
        // The game data's patients come first and the six named characters after, each as a hidden
        // child named after its data.
        foreach (var data in gameData.allPatients.Concat(characters.Select(name => Load<PatientData>("Patients/" + name))))
        {
            var patient = Child(tv.patientContainer.transform, data.name, false).AddComponent<Patient>();
            patient.data = data;
            // The pattern skips a null type, so data with no matching class gets only Patient.
            if (System.Type.GetType(data.name + ", Game") is System.Type own)
                patient.gameObject.AddComponent(own);
        }
        // What of theirs must not be blank: Beatrix's overlay hidden till she is deleted, Mona's masks told apart, the daughter's close-up, ZX-81's box and the stranger's other look drawn, Boris's and the anchor's own sound.
        var beatrix = tv.GetComponentInChildren<BeatrixMertens>(true);
        beatrix.missing = Child(beatrix, "missing").AddComponent<Image>();
        beatrix.missing.enabled = false;
        // Three mask sprites made in code, told apart only by name.
        tv.GetComponentInChildren<MonaTheMole>(true).maskSprites = new[] { new Sprite { name = "MaskOn" }, new Sprite { name = "MaskOff" }, new Sprite { name = "NoMask" } };
        var daughter = tv.GetComponentInChildren<Daughter>(true);
        daughter.closeUp = Child(daughter, "closeUp");
        daughter.closeUp.AddComponent<Image>();
        var boris = tv.GetComponentInChildren<BorisTheRepairMan>(true);
        boris.weldingSound = Child(boris, "weldingSound").AddComponent<AudioSource>();
        var zx = tv.GetComponentInChildren<ZX_81>(true);
        zx.box = Child(zx, "box").AddComponent<Image>().transform;
        var stranger = tv.GetComponentInChildren<PatientWithAlternative>(true);
        stranger.alternative = Child(stranger, "alternative");
        stranger.alternative.AddComponent<Image>();
        var anchor = tv.GetComponentInChildren<RasmussenNewsAnchor>(true);
        // The loop is a fresh AudioData instance rather than a loaded asset; it is named, then
        // SlotFiller fills its fields.
        anchor.audioLoop = ScriptableObject.CreateInstance<AudioData>();
        anchor.audioLoop.name = "audioLoop";
        SlotFiller.FillObject(anchor.audioLoop);

        var map = Root<MapScreenNew>("MapScreenNew");
        var card = Prefab<PatientCard>("PatientCard");
        // A card prefab made in the editor holds a patient; SetUp replaces it on every card.
        card.data = gameData.allPatients[0];
        // Each copy's button calls the OnClicked of its own PatientCard.
        card.button = WireOwn(card, c => c.OnClicked);
        // The card's parts are assets parented under the prefab: one portrait, four symptom icons
        // and two perk icons, the perk icons also buttons.
        card.portraitDisplay = CardPart(card.gameObject, "portraitDisplay");
        card.symptomIcons = new List<Image>();
        card.perkIcons = new List<UIButton>();
        for (int i = 1; i <= 4; i++)
            card.symptomIcons.Add(CardPart(card.gameObject, "symptomIcon" + i));
        for (int i = 1; i <= 2; i++)
            card.perkIcons.Add(CardPart(card.gameObject, "perkIcon" + i).gameObject.AddComponent<UIButton>());
        map.patientCardPrefab = card.gameObject;
        map.locationArrowPrefab = Prefab<LocationArrow>("LocationArrow").gameObject;
        map.map = Child(map, "map");
        // An 800 by 600 map; the five places lie inside it, the farthest at (-250, -150).
        map.map.GetComponent<RectTransform>().sizeDelta = new Vector2(800, 600);
        map.markers = new List<LocationMarker>();
        // Each marker stands at places indexed by the number of markers already made, so the first
        // location stands at (0, 0) and becomes homeMarker; a sixth location would run past places
        // and throw.
        foreach (var location in gameData.allLocations)
        {
            var marker = Child(map.map.transform, location.name).AddComponent<LocationMarker>();
            marker.transform.localPosition = places[map.markers.Count];
            // Each marker's click goes to its own OnClicked.
            Wire(marker.gameObject.AddComponent<UIButton>(), marker.OnClicked);
            marker.location = location;
            map.markers.Add(marker);
        }
        map.homeMarker = map.markers[0];
        // The tween eases in and out from 0 to 1 over one unit.
        map.tweenCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        // The TV's background takes the current place's when first shown; the alarm rings in the clinic's corridor, the home's background.
        tv.locationBackground = Child(tv, "locationBackground", false).AddComponent<Image>();
        // SetLocationBackground sits on the background's own object, which starts hidden.
        tv.locationBackground.gameObject.AddComponent<SetLocationBackground>();
        // The corridor is the background of the first location, the home marker's.
        alarm.corridor = map.homeMarker.location.background;
        // The city's parts that slide past the TV on a trip.
        tv.travelAnimationHolder = Child(tv, "travelAnimationHolder", false);
        tv.cityParts = new List<Image>();
        for (int i = 1; i <= 3; i++)
            tv.cityParts.Add(Child(tv.travelAnimationHolder.transform, "cityPart" + i).AddComponent<Image>());
        // The arrow prefab's private locationMarker is set to the home marker through Set.
        Set(map.locationArrowPrefab.GetComponent<LocationArrow>(), "locationMarker", map.homeMarker);
        map.districts = new List<District>();
        // Each district's data comes from Districts/<name>.
        foreach (string district in new[] { "Harbour", "OldTown" })
        {
            var item = Child(map, district).AddComponent<District>();
            item.data = Load<DistrictData>("Districts/" + district);
            map.districts.Add(item);
        }
        // Order matters: BuildDevicesA, B and C reach devices through Device<T>, which needs the
        // selector's list filled above, and BuildLocalization looks up by name objects that
        // BuildDays, BuildMenus and BuildExtras make.
        BuildDays();
        BuildVisit();
        BuildMenus();
        BuildExtras();
        BuildTreatmentDevices();
        BuildDevicesB();
        BuildDevicesC();
        BuildFlow();
        BuildDevicesA();
        BuildLocalization();
        // The closing pass sets the named colours of every live MonoBehaviour, parts made by the
        // Build steps included; types with no row in colours are left as they are. The CupKnob
        // lamp colours, for one, are set only here.
        foreach (var part in GameObject.AllLive().SelectMany(g => g.GetComponents<MonoBehaviour>()))
            Colour(part);
    }

    // The scene's own texts and language variants, with the localization components the scene gives them.
    static void BuildLocalization()
    {
        // First throws InvalidOperationException when nothing has the name, so every name used
        // here must exist by the time this runs.
        GameObject Named(string name) => GameObject.AllLive().First(g => g.name == name);
        Text Label(GameObject target, string english)
        {
            // The Text takes the English wording, and LocalizeTextField is pointed at that same
            // Text.
            var text = target.AddComponent<Text>();
            text.text = english;
            target.AddComponent<LocalizeTextField>().text = text;
            return text;
        }
        GameObject Art(Component parent, string name, bool active = true)
        {
            // The art's sprite is named after its object, such as "logoEnglish".
            var art = Child(parent, name, active);
            art.AddComponent<Image>().sprite = new Sprite { name = name };
            return art;
        }

        // Each pair names an object made earlier and the English it shows; the two sliders get a
        // Text as well.
        var labels = new[]
        {
            ("resumeButton", "Resume"), ("profilesButton", "Profiles"), ("settingsButton", "Settings"), ("exitButton", "Exit"),
            ("confirmExitButton", "Quit"), ("cancelExitButton", "Cancel"), ("confirmEraseProfileButton", "Erase"),
            ("cancelEraseProfileButton", "Cancel"), ("audioSlider", "Sound"), ("musicSlider", "Music"),
            ("changeLanguageButton", "Language"), ("confirmLanguageChangeButton", "Change language"), ("cancelLanguageChangeButton", "Cancel"),
            ("easyButton", "Easy"), ("normalButton", "Normal"), ("hardButton", "Hard")
        };
        foreach (var (name, english) in labels)
            Label(Named(name), english);
        // The chapter links of the table of contents already carry Text from BuildExtras, so only
        // the localizer is added, hidden links included.
        foreach (var link in Named("BookController").GetComponent<BookController>().pages[0].GetComponentsInChildren<BookTextMenuItem>(true))
            link.gameObject.AddComponent<LocalizeTextField>().text = link.text;
        for (int i = 1; i <= 3; i++)
        {
            // Slot i pairs with loadButton i and eraseButton i from BuildMenus; the "New game"
            // label sits on a new child of the slot's new-game button and is also kept as
            // newGameTextDisplay.
            var slot = Named("profile" + i).GetComponent<ProfileSlot>();
            slot.newGameTextDisplay = Label(Child(slot.newGameButton, "newGameTextDisplay"), "New game");
            Label(Named("loadButton" + i), "Load");
            Label(Named("eraseButton" + i), "Erase");
        }

        var intro = Object.FindObjectOfType<IntroHandler>();
        // The disclaimer starts hidden.
        intro.disclaimer = Label(Child(intro, "disclaimer", false), "All characters and events in this game are fictional. Any likeness to real persons is coincidental.");
        intro.logo2 = Child(intro, "logo2", false).AddComponent<Image>();
        // The selector holds two pieces of art under the hidden logo2: the English logo as
        // original and the translated one as alternative.
        var logo = intro.logo2.gameObject.AddComponent<LocalizedObjectSelector>();
        logo.original = Art(intro.logo2, "logoEnglish");
        logo.alternative = Art(intro.logo2, "logoTranslated");

        // The title hangs under the start screen's root made in BuildMenus; English is the default
        // and German the only variant, hidden at first.
        var title = Child(Object.FindObjectOfType<StartScreenHandler>().rootGameObject.transform, "startScreenTitle").AddComponent<LocalizedObjectSelectorAdvanced>();
        title.defaultObject = Art(title, "titleEnglish");
        title.variants = new List<localizedObject> { new localizedObject { languageID = "de", gameObject = Art(title, "titleGerman", false) } };

        // The day button's label, drawn larger in Chinese.
        var ui = Object.FindObjectOfType<MainUIHandler>();
        var days = Label(ui.dayButton.gameObject, "Days");
        days.fontSize = 8;
        // One Font object serves both as this label's font and as the UI's normal text font.
        days.font = ui.normalTextFont = new Font { name = "normalTextFont" };
        var chinese = days.gameObject.AddComponent<LocalizedTextFieldSettings>();
        // Size 8 holds by default, and 12 only when the language is "zh".
        chinese.languageSpecific = new OptionalString { isSet = true, value = "zh" };
        chinese.fontSize = new OptionalInt { isSet = true, value = 12 };
    }

    static void BuildDays()
    {
        var clock = Object.FindObjectOfType<Clock>();
        // The clock gets a button and a single day display.
        clock.button = Child(clock, "clockButton").AddComponent<UIButton>();
        clock.dayDisplays = new List<Text> { Child(clock, "dayDisplay").AddComponent<Text>() };

        var map = Object.FindObjectOfType<MapScreenNew>();
        // The map gets its own Image and becomes draggable with no centring snap, no socket, and
        // all three drag events going to it.
        map.map.AddComponent<Image>();
        var drag = map.map.AddComponent<Draggable>();
        drag.snapToCenter = false;
        // Unsocketed is added after Draggable, since its Awake looks the Draggable up.
        map.map.AddComponent<Unsocketed>();
        Dragged(drag);

        var ui = Object.FindObjectOfType<MainUIHandler>();
        ui.dayButton = Button(ui, "dayButton", ui.DayButtonClicked);
        ui.mapButton = Button(ui, "mapButton", ui.MapButtonClicked);
        ui.bookButton = Button(ui, "bookButton", ui.OnBookButtonClicked);
        var money = Child(ui, "moneyDisplay").AddComponent<MoneyDisplay>();
        var science = Child(ui, "scienceDisplay").AddComponent<ScienceDisplay>();
        money.display = money.gameObject.AddComponent<Text>();
        science.display = science.gameObject.AddComponent<Text>();
        // Money and science share the same three loaded ColorData objects.
        money.normalColor = science.normalColor = Load<ColorData>("Colors/White");
        money.increasingColor = science.increasingColor = Load<ColorData>("Colors/Green");
        money.decreasingColor = science.decreasingColor = Load<ColorData>("Colors/Red");
        var selector = Object.FindObjectOfType<DeviceSelector>();
        // The devices panel opens from the selector's main button.
        selector.mainButton = Button(selector, "mainButton", ui.ShowDevicesPanel);
        var overview = Object.FindObjectOfType<DayOverview>();
        var card = overview.dayCardPrefab.GetComponent<DayCard>();
        // The day card prefab's button is made here but given no click.
        card.button = card.gameObject.AddComponent<UIButton>();
        // The rewind and cancel buttons are made before the overview is hidden, so they start
        // hidden with it.
        Button(overview, "rewindButton", overview.OnRewindButtonPressed);
        Button(overview, "cancelRewindButton", overview.CancelRewind);
        overview.gameObject.SetActive(false);

        var outro = Object.FindObjectOfType<OutroHandler>();
        // Credits come from one entry; the ending statistics panel starts hidden, with an OK
        // button and a single ending whose event and name come from Resources.
        outro.creditsData = new List<TitleAndDescriptionData> { Load<TitleAndDescriptionData>("Credits/Team") };
        outro.endingStatistics = Child(outro, "endingStatistics", false).AddComponent<EndStatistics>();
        outro.endStatisticsOKButton = Child(outro.endingStatistics, "endStatisticsOKButton").AddComponent<UIButton>();
        outro.endingStatistics.endings = new List<EndStatistics.StoryEnding>
        {
            new EndStatistics.StoryEnding { eventData = Load<EventData>("Events/Ending"), name = Load<TextData>("Endings/GatesClosed") }
        };
        outro.gameObject.SetActive(false);
    }

    static void BuildVisit()
    {
        // Reads a non-public instance field only and returns the GameObject it holds or the object
        // of the Component it holds; a public, missing or empty field makes it throw.
        GameObject Slot(Component owner, string field)
        {
            object value = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
            return value as GameObject ?? ((Component)value).gameObject;
        }

        var ui = Object.FindObjectOfType<MainUIHandler>();
        // The mind scan works from day 1 on: a Day requirement with the relation at least 1.
        ui.mindScanIsWorking = new Requirement { type = Requirement.Type.Day, intRelation = new IntRelation { type = IntRelation.Is.AtLeast, value = 1 } };

        var panel = Object.FindObjectOfType<BottomRightButtonPanel>();
        // The panel's slots are filled first, since Slot reads them next.
        SlotFiller.FillObject(panel);
        // A linear tween that starts at 0.1 rather than 0.
        panel.flipper.tweenCurve = AnimationCurve.Linear(0, 0.1f, 1, 1);
        // The two small buttons move under their holder; then the big, cost and research buttons
        // and the holder itself are hidden, the small buttons with it.
        foreach (string button in new[] { "smallButton1", "smallButton2" })
            Slot(panel, button).transform.SetParent(Slot(panel, "smallButtonsHolder").transform);
        foreach (string button in new[] { "bigButton", "costButton", "researchButton", "smallButtonsHolder" })
            Slot(panel, button).SetActive(false);

        var map = Object.FindObjectOfType<MapScreenNew>();
        map.decsriptionPanel = Child(map, "decsriptionPanel").AddComponent<LocationDescriptionPanel>();

        // The ink scan's data is loaded once and shared by every patient's mount and the
        // examination controller below.
        var scanData = Load<DeviceData>("Devices/MindScanA_Ink_Controller");
        foreach (var patient in Object.FindObjectOfType<TopRightTV>().GetComponentsInChildren<Patient>(true))
        {
            // Each patient, hidden ones included, gets a face that points back to it and a scan
            // mount with an effect image.
            patient.face = Child(patient, "face").AddComponent<Face>();
            patient.face.patient = patient;
            // The mouth that speaks is the face's own.
            patient.mouth = patient.face.mouth = Drawn<Mouth>(patient.face, "mouth");
            // Drawn gives the mouth its Image; the sound source is added here.
            patient.mouth.gameObject.AddComponent<AudioSource>();
            var mount = Child(patient, "mindScanMount").AddComponent<MindScanMount>();
            mount.device = scanData;
            mount.effectObject = Child(mount, "effect");
            mount.effectObject.AddComponent<Image>();
        }

        // The bar goes into the panel's private symptomPoints slot before FillObject runs on the
        // panel, and the panel's flipper takes the same curve object as the button panel's.
        ui.midRightSlimPanel = Root<MidRightSlimPanel>("MidRightSlimPanel");
        ui.symptomPointsBar = Child(ui.midRightSlimPanel, "symptomPoints", false).AddComponent<SymptomPointsBar>();
        ui.symptomPointsBar.symptomPointPrfab = Prefab<SymptomPoint>("SymptomPoint").gameObject;
        Set(ui.midRightSlimPanel, "symptomPoints", ui.symptomPointsBar.gameObject);
        SlotFiller.FillObject(ui.midRightSlimPanel);
        ui.midRightSlimPanel.flipper.tweenCurve = panel.flipper.tweenCurve;
        // symptomInfo and examinationPoints are slots FillObject has filled; they get the info bar
        // with four symptom displays and the score module with three lamps.
        var info = Slot(ui.midRightSlimPanel, "symptomInfo").AddComponent<SymptomInfoBar>();
        var icons = new List<Image>();
        for (int i = 0; i < 4; i++)
            icons.Add(Child(info, "symptom" + (i + 1)).AddComponent<Image>());
        Set(info, "symptomDisplays", icons);
        var score = Slot(ui.midRightSlimPanel, "examinationPoints").AddComponent<InkTestScoreModule>();
        Set(score, "lamps", new[] { Child(score, "lamp1").AddComponent<Image>(), Child(score, "lamp2").AddComponent<Image>(), Child(score, "lamp3").AddComponent<Image>() });

        ui.examinationPanel = Child(ui, "examinationPanel", false);
        // The panel starts hidden; the controller shares the scan data loaded above.
        var scan = ui.examinationPanel.AddComponent<MindScanA_Ink_Controller>();
        scan.data = scanData;
        Set(scan, "tutorial", Load<EventData>("Events/Tutorial/MindScanTutorial"));
        scan.infoScreen = Child(scan, "infoScreen");
        scan.infoScreen.AddComponent<MindScanA_Ink_Display>();
        scan.controls = Child(scan, "controls").AddComponent<CanvasGroup>();
        scan.choices = new TextChoiceButton[3];
        for (int i = 0; i < 3; i++)
        {
            // choice copies i, so each button submits its own index, 0 to 2, and not the loop's
            // final value; all three buttons share the controls group.
            int choice = i;
            scan.choices[i] = Child(scan, "choice" + (i + 1)).AddComponent<TextChoiceButton>();
            scan.choices[i].button = scan.choices[i].gameObject.AddComponent<UIButton>();
            scan.choices[i].button.canvasGroup = scan.controls;
            Wire(scan.choices[i].button, () => scan.SubmitChoice(choice));
        }

        var result = Object.FindObjectOfType<ResultScreen>();
        // Each private ResultScreen slot gets a tutorial event; the device manager slot reuses the
        // research tutorial the EventHandler also holds.
        Set(result, "radioPhoneExplainesStress", Load<EventData>("Events/Tutorial/StressTutorial"));
        Set(result, "radioPhoneExplainesDeviceManager", Load<EventData>("Events/Tutorial/ResearchTutorial"));
        Set(result, "chooseMathingDeviceTutorial", Load<EventData>("Events/Tutorial/ChooseDeviceTutorial"));
        Set(result, "radioPhoneExplainesSpecials", Load<EventData>("Events/Tutorial/SpecialsTutorial"));
    }

    static void BuildMenus()
    {
        // A shutter that rests open when the scene starts, as the start screen's are.
        ScreenShutHandler Shutter(Component parent, string name)
        {
            // isOpenFromStart is private, so it is set through Set.
            var shutter = Child(parent, name).AddComponent<ScreenShutHandler>();
            Set(shutter, "isOpenFromStart", true);
            return shutter;
        }

        var start = Object.FindObjectOfType<StartScreenHandler>();
        start.mainScreenShutter = Shutter(start, "mainScreenShutter");
        start.speakerShutter = Shutter(start, "speakerShutter");
        // The hidden root holds the profile screen, settings, menu buttons and confirm shutters,
        // and is also the start screen's rootGameObject.
        var root = Child(start, "rootGameObject", false).transform;
        start.rootGameObject = root.gameObject;

        // Three profile slots, each with an info panel holding seven text displays set into the
        // slot's fields by name.
        var profiles = Child(root, "profileScreen", false).AddComponent<ProfileScreen>();
        profiles.profileSlots = new List<ProfileSlot>();
        for (int i = 1; i <= 3; i++)
        {
            var slot = Child(profiles, "profile" + i).AddComponent<ProfileSlot>();
            slot.infoPanel = Child(slot, "infoPanel" + i);
            slot.infoPanel.AddComponent<Image>();
            foreach (string text in new[] { "profileNameDisplay", "moneyAmountDisplay", "scienceAmountDisplay", "devicesAmountDisplay", "patientsAmountDisplay", "timeStampDisplay", "dayDisplay" })
                Set(slot, text, Child(slot.infoPanel.transform, text).AddComponent<Text>());
            // The new-game button sits on the slot, load and erase on its info panel; none is
            // wired here, and BuildLocalization labels them.
            slot.newGameButton = Button(slot, "newGameButton" + i);
            slot.loadButton = Button(slot.infoPanel.transform, "loadButton" + i);
            slot.eraseButton = Button(slot.infoPanel.transform, "eraseButton" + i);
            profiles.profileSlots.Add(slot);
        }

        // The settings screen made in BuildTreatment moves under the root and is hidden.
        var settings = start.settingsScreen;
        settings.transform.SetParent(root);
        settings.gameObject.SetActive(false);
        settings.audioSlider = Child(settings, "audioSlider").AddComponent<Slider>();
        settings.musicSlider = Child(settings, "musicSlider").AddComponent<Slider>();
        // Both sliders run from their default minimum to 10, and their listeners ignore the value
        // passed.
        settings.audioSlider.maxValue = settings.musicSlider.maxValue = 10;
        settings.audioSlider.onValueChanged.AddListener(_ => settings.OnAudioSliderChanged());
        settings.musicSlider.onValueChanged.AddListener(_ => settings.OnMusicSliderChanged());

        var language = Child(settings, "LanguageDropdown").AddComponent<LanguageDropdown>();
        language.container = Child(language, "container");
        // The open button is the RectTransform of a Button whose click opens the list, sized 80 by
        // 20.
        language.changeLanguageButton = Button(language, "changeLanguageButton", language.Open).GetComponent<RectTransform>();
        language.changeLanguageButton.sizeDelta = new Vector2(80, 20);
        // The language item prefab is an asset with a UIButton and a child "label" Text.
        var item = GameObject.CreateAsset("languageItem");
        item.AddComponent<UIButton>();
        GameObject.CreateAsset("label").AddComponent<Text>().transform.SetParent(item.transform);
        language.languageItemPrefab = item;
        // The dropdown entries come from the same table as the first-launch buttons, in the same
        // order.
        language.languages = languages.Select(l => new LanguageDropdown.LanguageInfo { displayName = l.name, languageCode = l.code }).ToList();
        language.confirmLanguageChangeScreen = Shutter(language, "confirmLanguageChangeScreen");
        // The confirm button is stored unwired; the cancel button is wired.
        language.confirmLanguageChangeButton = Button(language.confirmLanguageChangeScreen, "confirmLanguageChangeButton");
        Button(language.confirmLanguageChangeScreen, "cancelLanguageChangeButton", language.CancelChangeLanguage);
        // Apart from the menu's buttons: the list, open in the scene, closes itself while the pointer is off it and its button.
        language.transform.localPosition = new Vector3(0, -60, 0);

        // Resume comes first in the buttons list, then profiles, settings and exit; profiles and
        // settings open their own sub screen.
        start.resumeButton = Button(root, "resumeButton", start.OnResumeButtonCLicked);
        start.buttons = new List<UIButton>
        {
            start.resumeButton,
            Button(root, "profilesButton", () => start.ShowSubScreen(profiles)),
            Button(root, "settingsButton", () => start.ShowSubScreen(settings)),
            Button(root, "exitButton", start.OnExitButtonClicked)
        };
        // Two confirm shutters; exit confirm and both cancels are wired here, while erase confirm
        // is only stored on the handler.
        start.confirmExitShutter = Shutter(root, "confirmExitShutter");
        Button(start.confirmExitShutter, "confirmExitButton", start.OnConfirmExitClicked);
        Button(start.confirmExitShutter, "cancelExitButton", start.OnCancelExitClicked);
        start.confirmEraseProfileShutter = Shutter(root, "confirmEraseProfileShutter");
        start.confirmEraseProfileButton = Button(start.confirmEraseProfileShutter, "confirmEraseProfileButton");
        Button(start.confirmEraseProfileShutter, "cancelEraseProfileButton", start.OnCanceEraseProfileClicked);
    }

    static void BuildExtras()
    {
        GameObject MenuItem<T>(string name) where T : BookMenuItem
        {
            // A prefab of T whose copies each call their own OnItemClicked.
            var item = Prefab<T>(name);
            WireOwn(item, i => i.OnItemClicked);
            return item.gameObject;
        }
        BookListPage ListPage(BookController book, string name)
        {
            // Two columns; each page is appended to book.pages as it is made, so page order
            // follows the order of calls.
            var page = Child(book, name, false).AddComponent<BookListPage>();
            page.columns = new List<Transform> { Child(page, "column0").transform, Child(page, "column1").transform };
            book.pages.Add(page.gameObject);
            return page;
        }

        var gameData = Object.FindObjectOfType<GameDataManager>();

        var research = Object.FindObjectOfType<ResearchScreen>();
        var tabs = new List<ResearchTab>();
        foreach (var type in new[] { DeviceData.DeviceType.Treatment, DeviceData.DeviceType.Special, DeviceData.DeviceType.Consumable })
        {
            // Treatment gives "TreatmentTab" and "TreatmentCard", Special "SpecialTab" and
            // "SpecialCard", and Consumable "ConsumableTab" and "ShopCard".
            var tab = Child(research, type + "Tab").AddComponent<ResearchGridTab>();
            // deviceType is private, so it is set through Set.
            Set(tab, "deviceType", type);
            var card = Prefab<DeviceCard>(type == DeviceData.DeviceType.Consumable ? "ShopCard" : type + "Card");
            card.button = WireOwn(card, c => c.OnClicked);
            // Six card parts are set into the DeviceCard's fields by name.
            foreach (string part in new[] { "border", "illustrationDisplay", "glow", "symbolDisplay", "coolDownOverlay", "coolDownOverlayAnimation" })
                Set(card, part, CardPart(card.gameObject, part));
            // One prefab serves as both the tab's device card and consumable card, and carries the
            // card pointer wiring.
            tab.deviceCardPrefab = tab.consumableCardPrefab = card.gameObject;
            tab.deviceCardPrefab.AddComponent<CardPointer>();
            tab.shopSlotPrefab = Prefab<ShopSlot>("ShopSlot").gameObject;
            tabs.Add(tab);
        }
        Set(research, "panels", tabs);
        research.gameObject.SetActive(false);

        var book = Object.FindObjectOfType<BookController>();
        // With tableOfContent at page 0, this loop adds TreatmentList and SpecialList as pages 1
        // and 2; PatientList follows as 3 and DistrictList as 4, the order the chapter links below
        // rely on.
        foreach (var type in new[] { DeviceData.DeviceType.Treatment, DeviceData.DeviceType.Special })
        {
            var chapter = Child(book, type + "Pages").AddComponent<DevicePagesHandler>();
            chapter.typesInThisChapter = type;
            chapter.controller = book;
            chapter.deviceListPages = new List<BookListPage> { ListPage(book, type + "List") };
            chapter.deviceListPage = chapter.deviceListPages[0].gameObject;
            chapter.deviceListInfoBoxPrefab = MenuItem<DeviceInfoBox>("DeviceInfoBox");
            chapter.allDevices = new List<DevicePage>();
            foreach (var data in gameData.allDevices)
            {
                if (data.type != type)
                    continue;
                // Each device of the chapter's type gets a hidden page under the book; these pages
                // are not added to book.pages.
                var page = Child(book, data.name, false).AddComponent<DevicePage>();
                page.data = data;
                chapter.allDevices.Add(page);
            }
        }
        var patients = Child(book, "PatientPages").AddComponent<PatientPagesHandler>();
        patients.controller = book;
        patients.patientListPages = new List<BookListPage> { ListPage(book, "PatientList") };
        // The patient page prefab has four symptom point type images and is hidden.
        var patientPage = Prefab<PatientPage>("PatientPage");
        patientPage.symptomPointTypes = new List<Image>();
        for (int i = 1; i <= 4; i++)
            patientPage.symptomPointTypes.Add(CardPart(patientPage.gameObject, "symptomPointType" + i));
        patients.patientPagePrefab = patientPage.gameObject;
        patients.patientPagePrefab.SetActive(false);
        patients.patientListInfoBoxPrefab = MenuItem<PatientInfoBox>("PatientInfoBox");
        patients.pagesParent = book.transform;
        var districts = Child(book, "DistrictList", false).AddComponent<DistrictsListHandler>();
        districts.textMenuItemPrefab = MenuItem<BookTextMenuItem>("DistrictItem");
        var info = Child(book, "DistrictInfo", false);
        info.AddComponent<Text>();
        // The info page holds two district entries.
        info.AddComponent<BookInfoPage>().info = new List<BookInfoBitData> { Load<BookInfoBitData>("Book/Harbour"), Load<BookInfoBitData>("Book/OldTown") };
        districts.infoPage = info;
        book.pages.Add(districts.gameObject);
        book.pages.Add(info);
        // Link i opens page i + 1: "Treatments" opens TreatmentList, "Patients" PatientList and
        // "Districts" DistrictList.
        string[] chapters = { "Treatments", "Specials", "Patients", "Districts" };
        for (int i = 0; i < chapters.Length; i++)
        {
            var link = Child(book.pages[0].transform, chapters[i]).AddComponent<BookTextMenuItem>();
            link.text = link.gameObject.AddComponent<Text>();
            link.text.text = chapters[i];
            link.linkPage = book.pages[i + 1];
            Wire(link.gameObject.AddComponent<UIButton>(), link.OnItemClicked);
        }
        // The book is hidden after its pages and links exist.
        book.gameObject.SetActive(false);

        var coffee = Object.FindObjectOfType<CoffeeMachine>();
        coffee.coffeeCupCombined = Child(coffee, "coffeeCup");
        Wire(coffee.coffeeCupCombined.AddComponent<UIButton>(), coffee.OnCoffeeCupClicked);
        coffee.gameObject.SetActive(false);
        var events = Object.FindObjectOfType<EventHandler>();
        // Story stays first and Extras is added after it.
        events.eventPacks = new[] { events.eventPacks[0], Load<EventPack>("EventPacks/Extras") };
    }

    static void BuildTreatmentDevices()
    {
        var selector = Object.FindObjectOfType<DeviceSelector>();
        var tv = Object.FindObjectOfType<TopRightTV>();
        // The devices' mounts: on each patient for a device that looks its mount up there, with its effect; over the patient for the others but the ear, light and pendulum, whose blocks make theirs.
        foreach (var device in selector.devices)
        {
            // DeclaringType tells whether the device's class declares its own public
            // FindMountForCurrentPatient or keeps Device's; GetMethod finds only public methods,
            // so a missing one makes this line throw.
            if (device.GetType().GetMethod("FindMountForCurrentPatient").DeclaringType == typeof(Device))
            {
                foreach (var patient in tv.GetComponentsInChildren<Patient>(true))
                {
                    // One hidden mount per patient, named after the device, such as
                    // "DeviceA_EyeMount", with a hidden effect image.
                    var mount = DrawnMount<Mount>(patient, device.name + "Mount");
                    mount.device = device.data;
                    mount.effectObject = Child(mount, device.name + "Effect", false);
                    mount.effectObject.AddComponent<Image>();
                }
            }
            else if (!(device is DeviceE_Ear || device is DeviceG_Light || device is DeviceT_Pendulum))
                device.mount = DrawnMount<Mount>(tv.patientContainer.transform, device.name + "Mount");
        }
        // Both card prefabs get the pointer wiring, a button without a click and four image parts.
        foreach (var card in new[] { selector.deviceCardPrefab, selector.consumableCardPrefab })
        {
            card.AddComponent<CardPointer>();
            var deviceCard = card.GetComponent<DeviceCard>();
            deviceCard.button = card.AddComponent<UIButton>();
            deviceCard.glow = CardPart(card, "glow");
            deviceCard.illustrationDisplay = CardPart(card, "illustrationDisplay");
            deviceCard.symbolDisplay = CardPart(card, "symbolDisplay");
            deviceCard.coolDownOverlayAnimation = CardPart(card, "coolDownOverlayAnimation");
        }

        Device<DeviceConsumable>().gameObject.AddComponent<CanvasGroup>();

        var counting = Device<TreatmentD_CountingDevice>();
        counting.symbolContainers = new List<CountingDeviceSymbolParticle>();
        counting.staticNoiseStripes = new List<Image>();
        counting.choiceButtons = new List<UIButton>();
        // Each of nine passes adds a symbol with its display, a static stripe and a choice button;
        // value copies i, so "choice3" submits 3 and the values run 1 to 9.
        for (int i = 1; i <= 9; i++)
        {
            var symbol = Child(counting, "symbol" + i).AddComponent<CountingDeviceSymbolParticle>();
            symbol.symbolDisplay = symbol.gameObject.AddComponent<Image>();
            counting.symbolContainers.Add(symbol);
            counting.staticNoiseStripes.Add(Child(counting, "stripe" + i).AddComponent<Image>());
            int value = i;
            counting.choiceButtons.Add(Control(counting, Button(counting, "choice" + i), () => counting.SubmitChoice(value)));
        }
        counting.dynamicNoiseStribes = new List<Image>();
        counting.dynamicBackgroundStribes = new List<Image>();
        for (int i = 1; i <= 3; i++)
        {
            counting.dynamicNoiseStribes.Add(Child(counting, "noiseStripe" + i).AddComponent<Image>());
            counting.dynamicBackgroundStribes.Add(Child(counting, "backgroundStripe" + i).AddComponent<Image>());
        }
        // Three symbol sprites, told apart by name.
        counting.symbolSprites = new List<Sprite> { new Sprite { name = "circle" }, new Sprite { name = "cross" }, new Sprite { name = "star" } };
        counting.searchButton = Button(counting, "searchButton");
        // The search button's private OnPressedEvent is replaced with a new event that calls
        // OnSearchButtonDown.
        var searchDown = new UnityEngine.Events.UnityEvent();
        searchDown.AddListener(counting.OnSearchButtonDown);
        Set(counting.searchButton, "OnPressedEvent", searchDown);

        var ui = Object.FindObjectOfType<MainUIHandler>();
        ui.experimentationPanel = Child(ui, "experimentationPanel", false);
        var experiment = ui.experimentationPanel.AddComponent<ExperimentationDevice>();
        experiment.data = Load<DeviceData>("Devices/ExperimentationDevice");
        experiment.middleKnob = Knob(experiment, "middleKnob");
        experiment.leftKnob = Knob(experiment, "leftKnob");
        experiment.cableSockets = new Bool[3];
        experiment.needles = new List<NeedleMeter>();
        for (int i = 0; i < 3; i++)
        {
            // Sockets sit at x -40, 0 and 40, all at y -60, each beside a needle meter whose
            // indicator is the meter's own object.
            experiment.cableSockets[i] = Child(experiment, "cableSocket" + i).AddComponent<Bool>();
            experiment.cableSockets[i].transform.localPosition = new Vector3(40 * i - 40, -60, 0);
            experiment.needles.Add(Drawn<NeedleMeter>(experiment, "needle" + i));
            experiment.needles[i].indicatorNeedle = experiment.needles[i].gameObject;
        }
        // Two cables for the three sockets, plugged into the first two.
        for (int i = 0; i < 2; i++)
        {
            // Each cable starts in socket i, sets that socket's value to true, moves onto it,
            // snaps to the closest socket within 10 and gets the drag events.
            var cable = Child(experiment, "cable" + (i + 1)).AddComponent<DraggableCable>();
            cable.sockets = experiment.cableSockets;
            cable.snapDist = 10;
            cable.snapToClosest = true;
            cable.currentSocket = experiment.cableSockets[i];
            cable.currentSocket.value = true;
            cable.transform.position = cable.currentSocket.transform.position;
            Dragged(cable);
        }
        // FillObject runs once sockets and cables are set; the toggles it fills are then tied to
        // the device's controls group and wired with no click.
        SlotFiller.FillObject(experiment);
        foreach (var toggle in new[] { experiment.buttonToggle, experiment.leftFlip, experiment.rigthFlip })
            Control(experiment, toggle);
        // By this line controls exists, made by FillObject or by the first Control call, and both
        // knobs share it.
        experiment.middleKnob.canvasGroup = experiment.leftKnob.canvasGroup = experiment.controls;
    }

    // A mount the scene draws, hidden till its device mounts it; it slides in and out.
    static T DrawnMount<T>(Component parent, string name) where T : Mount
    {
        var part = Child(parent, name, false);
        // The mount's sprite is named after its object.
        part.AddComponent<Image>().sprite = new Sprite { name = name };
        var mount = part.AddComponent<T>();
        // Intro and outro share one curve object.
        mount.introAnimation = mount.outroAnimation = AnimationCurve.EaseInOut(0, 0, 1, 1);
        return mount;
    }

    static void BuildDevicesC()
    {
        T Find<T>() where T : Device
        {
            // Fetches the device and fills its slots in one step; the lists filled here are the
            // ones the code below adds to.
            var device = Device<T>();
            SlotFiller.FillObject(device);
            return device;
        }
        var heart = Find<StressDeviceA_Heart>();
        // The lamp order climbs from 0 to 4 and back down without repeating the ends, eight steps,
        // and the correct lamp is 2, the middle one.
        heart.order = new[] { 0, 1, 2, 3, 4, 3, 2, 1 };
        heart.correctIndex = 2;
        for (int i = 0; i < 5; i++)
        {
            heart.lamps.Add(Child(heart, "lamp" + i).AddComponent<Image>());
            // Lamps stand 20 apart from x -40 to 40 at y 40, all off at first; the target takes
            // the correct lamp's position, (0, 40).
            heart.lamps[i].transform.localPosition = new Vector3(20 * i - 40, 40, 0);
            heart.lamps[i].enabled = false;
        }
        Child(heart, "target").AddComponent<Image>().transform.localPosition = heart.lamps[heart.correctIndex].transform.localPosition;
        Control(heart, Child(heart, "heartButton").AddComponent<UIButton>(), heart.Submit);

        var pendulum = Device<DeviceT_Pendulum>();
        pendulum.mount = Drawn<Mount>(pendulum, "mount");
        // The crystal's overlay plays its pulse each time the game resumes the crystal's animation.
        pendulum.crystalAnimation = Animation(pendulum, "crystalPulsateOverlay");
        // Two pulse sprites, crystalPulse0 and crystalPulse1, played once and not looped; the
        // overlay is the animation's own image.
        pendulum.crystalAnimation.sprites = new List<Sprite>(Sprites("crystalPulse", 2));
        pendulum.crystalAnimation.loop = false;
        pendulum.crystalPulsateOverlay = pendulum.crystalAnimation.displayImage;

        var search = Find<PersonalityA_SymbolSearch>();
        for (int i = 0; i < 5; i++)
            search.symbolSprites.Add(new PersonalityA_SymbolSearch.SymbolSprites { big = new Sprite { name = "big" + i }, small = new Sprite { name = "small" + i } });
        for (int i = 0; i < 3; i++)
        {
            // index copies i, so each button reports its own 0 to 2; each button gets a child
            // image for its symbol.
            int index = i;
            search.symbolPoints.Add(new PersonalityA_SymbolSearch.SymbolPoint { point = Child(search, "point" + i).transform });
            search.buttons.Add(Control(search, Child(search, "symbolButton" + i).AddComponent<UIButton>(), () => search.OnButtonClicked(index)));
            search.buttonSymbolDisplays.Add(Child(search.buttons[i], "symbol").AddComponent<Image>());
        }
        // touchScreen is a slot FillObject filled.
        Control(search, search.touchScreen, search.OnTochScreenTouched);

        var harvester = Find<KnowledgeHarvesterDevice>();
        harvester.neck.gameObject.AddComponent<Image>();
        harvester.rod.gameObject.AddComponent<Image>();
        harvester.wrinkleCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        Control(harvester, harvester.rodButton, harvester.OnRodFired);
        for (int i = 0; i < 6; i++)
        {
            // Six counter images on each side.
            harvester.leftCounter.Add(Child(harvester, "leftCounter" + i).AddComponent<Image>());
            harvester.rightCounter.Add(Child(harvester, "rightCounter" + i).AddComponent<Image>());
        }
        // The strings lie under the three lanes of the notes, which fall from 118 to -82.
        foreach (float x in new[] { -21.5f, -0.5f, 21.5f })
        {
            // index is the count before the add, so 0, 1 and 2 when the list starts empty; each
            // string sits at its lane's x and at y -50.
            int index = harvester.noteButtons.Count;
            var button = Control(harvester, Child(harvester, "string" + index).AddComponent<UIButton>(), () => harvester.OnGuitarString(index));
            button.transform.localPosition = new Vector3(x, -50, 0);
            harvester.noteButtons.Add(button);
        }
    }

    static void BuildDevicesA()
    {
        var eye = Device<DeviceA_Eye>();
        eye.useRythm = eye.useSymbols = true;
        // Four pupil symbols, pupilSymbol0 to pupilSymbol3.
        eye.allPupilSymbols = Sprites("pupilSymbol", 4);
        eye.chosenPupilSymbolDisplays = new Image[3];
        eye.chosenPupilSymbolEyeLids = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            // Three choice buttons, each its own symbol display with a child eyelid; index copies
            // i, so each changes its own choice.
            int index = i;
            var choice = Control(eye, Button(eye, "choiceEye" + (i + 1)), () => eye.ChangeSymbolChoice(index));
            eye.chosenPupilSymbolDisplays[i] = choice.gameObject.AddComponent<Image>();
            eye.chosenPupilSymbolEyeLids[i] = Child(choice, "eyeLid" + (i + 1)).AddComponent<Image>();
        }
        Control(eye, Button(eye, "eyeSubmit"), eye.SubmitChoice);

        var mouth = Device<DeviceB_Mouth>();
        // The mouth gets a knob and five mouth sprites, mouth0 to mouth4.
        mouth.knob = Knob(mouth, "mouthKnob");
        mouth.mouthSprites = Sprites("mouth", 5);
        // The row of lights that light up as the knob turns, red after a loss.
        mouth.lights = new Image[5];
        for (int i = 0; i < 5; i++)
        {
            mouth.lights[i] = Child(mouth, "mouthLight" + (i + 1)).AddComponent<Image>();
            // Lights stand 20 apart from x -40 to 40 at y 60.
            mouth.lights[i].transform.localPosition = new Vector3(-40 + 20 * i, 60, 0);
        }
        mouth.on = Load<ColorData>("Colors/Green");
        mouth.off = Load<ColorData>("Colors/Grey");
        mouth.warning = Load<ColorData>("Colors/Red");

        var words = Device<DeviceC_Words>();
        words.display = Child(words, "display").AddComponent<Image>();
        // The display is 120 by 96.
        words.display.rectTransform.sizeDelta = new Vector2(120, 96);
        words.scaleFactor = 10;
        // The letters' colours: the filler ends on the dark one, the hidden word on the bright one.
        words.color1 = Load<ColorData>("Colors/Grey");
        words.color2 = Load<ColorData>("Colors/Green");
        var letter = GameObject.CreateAsset("letter");
        // The letter prefab is an asset whose WordPuzzleLetter points at its own Text.
        letter.AddComponent<WordPuzzleLetter>().text = letter.AddComponent<Text>();
        words.letterPrefab = letter;
        words.deletionButton = Control(words, Button(words, "deleteWord"), words.DeleteWord);
        words.nextButton = Control(words, Button(words, "nextWord"), words.NextTask);
        // FillObject runs after the display, prefab and buttons are set; the sliders used next are
        // slots it filled, and a change on either calls OnSearch.
        SlotFiller.FillObject(words);
        words.slider1.onValueChanged.AddListener(_ => words.OnSearch());
        words.slider2.onValueChanged.AddListener(_ => words.OnSearch());

        var ear = Device<DeviceE_Ear>();
        var earMount = Child(ear, "earMount").AddComponent<MultipartMount>();
        // The ear's mount is a MultipartMount of three drawn mounts.
        earMount.parts = new List<Mount> { DrawnMount<Mount>(earMount, "earMount1"), DrawnMount<Mount>(earMount, "earMount2"), DrawnMount<Mount>(earMount, "earMount3") };
        ear.mount = earMount;
        ear.phone = Child(ear, "phone").AddComponent<EarPhone>();
        ear.phone.foldOutAnimation = Animation(ear.phone, "foldOutAnimation");
        ear.flatCurve = Animation(ear, "flatCurve");
        ear.wildCurve = Animation(ear, "wildCurve");
        ear.inputs = new UIToggle[6];
        for (int i = 0; i < 6; i++)
            ear.inputs[i] = Control(ear, Drawn<UIToggle>(ear, "earInput" + (i + 1)));
        ear.submitButton = Control(ear, Button(ear, "earSubmit"), ear.Submit);
        ear.visualRythmCue = Child(ear, "visualRythmCue").AddComponent<Image>();
        // The rhythm cue starts off.
        ear.visualRythmCue.enabled = false;

        var light = Device<DeviceG_Light>();
        light.frequencySlider = Child(light, "frequencySlider").AddComponent<Slider>();
        // The frequency runs 0 to 6; letting go is caught as PointerUp through an EventTrigger,
        // since a Slider offers only onValueChanged.
        light.frequencySlider.maxValue = 6;
        light.frequencySlider.onValueChanged.AddListener(light.OnFrequencyChanged);
        On(light.frequencySlider, UnityEngine.EventSystems.EventTriggerType.PointerUp, light.OnFrequencySliderLetGo);
        light.powerSwitch = Child(light, "powerSwitch").AddComponent<Slider>();
        light.powerSwitch.onValueChanged.AddListener(light.OnPowerToggle);
        light.typeButtons = new UIToggle[3];
        light.faceButtons = new List<UIToggle>();
        for (int i = 0; i < 3; i++)
        {
            // type and face are declared inside the loop, so each lambda passes its own toggle.
            var type = light.typeButtons[i] = Drawn<UIToggle>(light, "lightType" + (i + 1));
            Control(light, type, () => light.OnTypeButtonClicked(type));
            var face = Drawn<UIToggle>(light, "faceLight" + (i + 1));
            Control(light, face, () => light.OnFaceButtonClicked(face));
            light.faceButtons.Add(face);
        }
        // The lamps over the patient light its face in the type's colour (the type buttons as a binary number), to the rhythm.
        var lamps = DrawnMount<LightDeviceMount>(Object.FindObjectOfType<TopRightTV>().patientContainer.transform, "lightMount");
        // The mount points back to the light and has three face lamps.
        lamps.lightDevice = light;
        lamps.faceLights = new Image[3];
        for (int i = 0; i < 3; i++)
            lamps.faceLights[i] = Child(lamps, "faceLamp" + (i + 1)).AddComponent<Image>();
        // Eight colours, one for each value 0 to 7 that three binary digits can take, loaded by
        // name.
        lamps.colors = new[] { "Grey", "Red", "Green", "Yellow", "Blue", "Magenta", "Cyan", "White" }.Select(c => Load<ColorData>("Colors/" + c)).ToArray();
        light.mount = lamps;
        light.rythmKnob = Knob(light, "rythmKnob");
        // Four steps; the knob's slots are filled before its two events get listeners.
        light.rythmKnob.steps = 4;
        SlotFiller.FillObject(light.rythmKnob);
        light.rythmKnob.OnKnobValueChanged.AddListener(light.OnRythmChanged);
        light.rythmKnob.yourCustomEvent.AddListener(light.OnRythmKnobLetGo);
        // Four rhythm lamps, one per knob step.
        light.rythmSettings = new Image[4];
        for (int i = 0; i < 4; i++)
            light.rythmSettings[i] = Child(light, "rythmLamp" + (i + 1)).AddComponent<Image>();
        // Each task points back to the device and carries its text data from LightTasks/; the face
        // task takes a list of texts.
        light.setFrequency = new LightDeviceTaskSetFrequency { device = light, taskText = Load<TextData>("LightTasks/Frequency") };
        light.setLightType = new LightDeviceTaskSetType { device = light, taskText = Load<TextData>("LightTasks/Type") };
        light.setRythm = new LightDeviceTaskSetRythm { device = light, taskText = Load<TextData>("LightTasks/Rythm") };
        light.setFaceButton = new SetFaceButton { device = light, taskTexts = Load<TextDataList>("LightTasks/Face") };
        light.togglePower = new TogglePower
        {
            device = light,
            toggleOn = Load<TextData>("LightTasks/PowerOn"),
            toggleOff = Load<TextData>("LightTasks/PowerOff"),
            toggleXTimes = Load<TextData>("LightTasks/PowerTimes")
        };
    }

    // A button among the device's controls, tied to their lock and wired in the scene.
    static T Control<T>(Device device, T button, System.Action onClick = null) where T : UIButton
    {
        // The group is made on first need as a child named "controls", so all of a device's
        // buttons share one group; Wire runs even when no click is given.
        if (!device.controls)
            device.controls = Child(device, "controls").AddComponent<CanvasGroup>();
        button.canvasGroup = device.controls;
        Wire(button, onClick);
        return button;
    }

    // The device of the type, among the scene's devices.
    static T Device<T>() where T : Device
    {
        // List.Find gives the first device that is a T, subclasses included, or null, which the
        // cast keeps as null.
        return (T)Object.FindObjectOfType<DeviceSelector>().devices.Find(d => d is T);
    }

    static Sprite[] Sprites(string name, int count)
    {
        // Names run from name0 upward: Sprites("mouth", 3) gives mouth0, mouth1 and mouth2.
        var sprites = new Sprite[count];
        for (int i = 0; i < count; i++)
            sprites[i] = new Sprite { name = name + i };
        return sprites;
    }

    static SimpleSpriteAnimation Animation(Component parent, string name)
    {
        // A drawn animation whose display is its own Image and whose one sprite is name0; callers
        // replace the list when they need more frames.
        var animation = Drawn<SimpleSpriteAnimation>(parent, name);
        animation.displayImage = animation.GetComponent<Image>();
        animation.sprites = new List<Sprite>(Sprites(name, 1));
        return animation;
    }

    // A part the scene draws with an image of its own.
    static T Drawn<T>(Component parent, string name) where T : Component
    {
        var part = Child(parent, name);
        part.AddComponent<Image>();
        return part.AddComponent<T>();
    }

    static UIKnob Knob(Component parent, string name)
    {
        return Drawn<UIKnob>(parent, name);
    }

    static Image CardPart(GameObject card, string name)
    {
        // Made with CreateAsset like the card prefabs, unlike Child, and parented under the card.
        var part = GameObject.CreateAsset(name);
        part.transform.SetParent(card.transform);
        return part.AddComponent<Image>();
    }

    // A draggable that rests in no socket, so a drop that takes it nowhere leaves it where it is.
    class Unsocketed : MonoBehaviour
    {
        void Awake()
        {
            GetComponent<Draggable>().currentSocket = null;
        }
    }

    // The card's pointer wiring in the scene: press, begin, drag and end of a drag go to the card.
    class CardPointer : MonoBehaviour
    {
        void Awake()
        {
            // The trigger is always added new, not reused, with four entries; BeginDrag casts its
            // data to PointerEventData, so it must come from a pointer event.
            var card = GetComponent<DraggableCard>();
            card.currentSocket = null; // a card rests in no socket, so a drop that takes it nowhere puts it back
            var trigger = gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
            Add(trigger, UnityEngine.EventSystems.EventTriggerType.PointerDown, _ => card.OnMouseDown());
            Add(trigger, UnityEngine.EventSystems.EventTriggerType.BeginDrag, data => card.OnBeginDrag((UnityEngine.EventSystems.PointerEventData)data));
            Add(trigger, UnityEngine.EventSystems.EventTriggerType.Drag, _ => card.OnDrag());
            Add(trigger, UnityEngine.EventSystems.EventTriggerType.EndDrag, _ => card.OnDragEnded());
        }

        static void Add(UnityEngine.EventSystems.EventTrigger trigger, UnityEngine.EventSystems.EventTriggerType type, UnityEngine.Events.UnityAction<UnityEngine.EventSystems.BaseEventData> action)
        {
            // Appends one entry that passes the event data through to the action.
            var entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = type };
            entry.callback.AddListener(action);
            trigger.triggers.Add(entry);
        }
    }

    static void BuildDevicesB()
    {
        var blood = Device<DeviceH_Blood>();
        // The slots are filled first; the sliders, tube animations, controls and curve materials
        // used below come from it.
        SlotFiller.FillObject(blood);
        // Both lists hold six values, matching sliders that run 0 to 5; each value of the second
        // is double the first's, from 0 up to 10.
        blood.validValuesForCurve1 = new[] { 0, 1, 2, 3, 4, 5 };
        blood.validValuesForCurve2 = new[] { 0, 2, 4, 6, 8, 10 };
        blood.slider1.maxValue = blood.slider2.maxValue = 5;
        // One frame rate, 0.1, for both tube animations.
        blood.bloodFlowInTube.customFrameRates = blood.bloodFlowOutTube.customFrameRates = new[] { 0.1f };
        // The blood and foot curves share one curve object.
        blood.bloodIn = blood.footIn = AnimationCurve.EaseInOut(0, 0, 1, 1);
        Button(blood, "bloodSubmit", blood.Submit).canvasGroup = blood.controls;
        foreach (var curve in new[] { blood.taskCurve, blood.curve1, blood.curve2, blood.curveCombined })
            Child(blood, curve.name).AddComponent<Image>().material = curve;
        // The drops that fly in with the task blood and out on submit.
        blood.bloodDrops = new Image[5];
        // Five drops sharing the sprite name "bloodDrop".
        for (int i = 0; i < blood.bloodDrops.Length; i++)
        {
            blood.bloodDrops[i] = Child(blood, "bloodDrop" + (i + 1)).AddComponent<Image>();
            blood.bloodDrops[i].sprite = new Sprite { name = "bloodDrop" };
        }

        var nose = Device<DeviceN_Nose>();
        // FillObject makes the flippers and buttons that NosePanels works on.
        SlotFiller.FillObject(nose);
        nose.leftButtonFlipper.panels = NosePanels(nose, "left", nose.leftButtonFlipper, nose.correctLeftButton, nose.wrongLeftButton);
        nose.rightButtonFlipper.panels = NosePanels(nose, "right", nose.rightButtonFlipper, nose.correctRightButton, nose.wrongRightButton);
        // The correct and wrong buttons on each side call their own handler.
        Wire(nose.correctLeftButton, nose.OnLeftCorrectButtonPressed);
        Wire(nose.correctRightButton, nose.OnRightCorrectButtonPressed);
        Wire(nose.wrongLeftButton, nose.OnLeftFailButton);
        Wire(nose.wrongRightButton, nose.OnRightFailButton);
        for (int i = 1; i <= 6; i++)
            nose.pointLamps.Add(Child(nose, "lamp" + i).AddComponent<Image>());
        // The juice that runs up each tube a part at a time after a hit, dark till then.
        foreach (var tube in new[] { nose.leftTube, nose.rightTube })
        {
            // Four juice images per tube, hidden, stacked 10 apart at y 0, 10, 20 and 30, and
            // named after the tube.
            tube.images = new Image[4];
            for (int i = 0; i < tube.images.Length; i++)
            {
                tube.images[i] = Child(tube, tube.name + "Juice" + (i + 1)).AddComponent<Image>();
                tube.images[i].sprite = new Sprite { name = "juice" };
                tube.images[i].enabled = false;
                tube.images[i].transform.localPosition = new Vector3(0, 10 * i);
            }
        }

        var cups = Device<Device_Cups2>();
        cups.cupKnobs = new List<CupKnob>();
        cups.skinPieces = new List<Image>();
        for (int i = 1; i <= 3; i++)
        {
            var cupKnob = Child(cups, "cupKnob" + i).AddComponent<CupKnob>();
            cupKnob.knob = Knob(cupKnob, "knob" + i);
            // Twelve steps, with one lamp and one skin frame for each.
            cupKnob.knob.steps = 12;
            // One lamp a knob step, round the knob where its pointer stands at that step.
            cupKnob.lamps = new List<Image>();
            for (int step = 0; step < cupKnob.knob.steps; step++)
            {
                var lamp = Child(cupKnob, "knob" + i + "Lamp" + step).AddComponent<Image>();
                lamp.sprite = new Sprite { name = "lamp" };
                // Step 0 is at 90 degrees, the top, and each step turns 30 degrees clockwise; step
                // 3 gives 0 degrees and puts the lamp at (20, 0), right of the knob, on a radius
                // of 20.
                float angle = (90f - 360f * step / cupKnob.knob.steps) * Mathf.PI / 180f;
                lamp.transform.localPosition = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * 20;
                cupKnob.lamps.Add(lamp);
            }
            // The patient's skin the cup comes down on.
            var skinPiece = Child(cupKnob, "skinPiece" + i).AddComponent<Image>();
            skinPiece.sprite = new Sprite { name = "skinPiece" };
            cups.skinPieces.Add(skinPiece);
            // The cup follows its own knob.
            cupKnob.cup = Child(cupKnob, "cup" + i).AddComponent<Cup>();
            cupKnob.cup.controlKnob = cupKnob.knob;
            // The skin shows the knob's step as its frame, and flaps through its material.
            cupKnob.cup.skinAnimation = Animation(cupKnob.cup, "skinAnimation" + i);
            // Twelve skin frames, skin0 to skin11, one per knob step; the flap material is a new
            // Material, named only.
            cupKnob.cup.skinAnimation.sprites = new List<Sprite>(Sprites("skin", 12));
            cupKnob.cup.skinAnimation.displayImage.material = new Material { name = "flap" };
            cups.cupKnobs.Add(cupKnob);
        }
        cups.confirmButton = Button(cups, "confirmButton", cups.OnConfirmButtonClicked);

        var maze = Device<DeviceM_MindMaze>();
        maze.knob = Knob(maze, "knob");
        // One maze, drawn with an Image, carrying a Rigidbody2D.
        maze.mazes = new List<Rigidbody2D> { Drawn<Rigidbody2D>(maze, "maze") };
        // The UI's patient container is the TV's.
        Object.FindObjectOfType<MainUIHandler>().patientContainer = Object.FindObjectOfType<TopRightTV>().patientContainer.transform;
    }

    // The covers the nose's buttons pop out from: panel 0 hides them, panel 1 holds them; a click on a cover starts a round.
    static List<GameObject> NosePanels(DeviceN_Nose nose, string side, BinaryPanelFlipper flipper, UIButton correct, UIButton wrong)
    {
        // The cover stays shown and starts a task on click; the button holder starts hidden.
        var cover = Child(nose, side + "Cover");
        Wire(cover.AddComponent<UIButton>(), nose.NewTask);
        var buttons = Child(nose, side + "Buttons", false);
        // A linear tween from 0 to 1.
        flipper.tweenCurve = AnimationCurve.Linear(0, 0, 1, 1);
        // Both buttons move under the holder, so they show and hide with it.
        correct.transform.SetParent(buttons.transform);
        wrong.transform.SetParent(buttons.transform);
        return new List<GameObject> { cover, buttons };
    }

    static void BuildFlow()
    {
        var ui = Object.FindObjectOfType<MainUIHandler>();
        // One text monitor is every patient's speech box and the result screen's private
        // textMonitor.
        ui.bottomRightTV = Child(ui, "bottomRightTV").AddComponent<TextMonitor>();
        foreach (var patient in Object.FindObjectOfType<TopRightTV>().GetComponentsInChildren<Patient>(true))
            patient.speechBox = ui.bottomRightTV;
        Set(Object.FindObjectOfType<ResultScreen>(), "textMonitor", ui.bottomRightTV);

        // Each bar's fill is the bar's own image, easing to its value; its shadow lies behind.
        var monitor = Object.FindObjectOfType<PatientMonitor>();
        monitor.healthBar = Drawn<HealthBar>(monitor, "healthBar");
        monitor.personalityBar = Drawn<HealthBar>(monitor, "personalityBar");
        foreach (var bar in new[] { monitor.healthBar, monitor.personalityBar })
        {
            bar.fill = bar.GetComponent<Image>();
            bar.shadow = Child(bar, "shadow").AddComponent<Image>();
            // Both bars ease at speed 4.
            bar.barEffectSpeed = 4;
        }
    }
}
