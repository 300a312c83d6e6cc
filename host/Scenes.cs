// The game's scenes, built the way the engine would load them: root objects of the game's own classes; SlotFiller blanks the rest.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    public const string First = "LanguageSelection";

    public static void Register()
    {
        SceneManager.RegisterScene(First, BuildLanguageSelection);
        SceneManager.RegisterScene("CompanyLogos", BuildCompanyLogos);
        SceneManager.RegisterScene("Treatment", BuildTreatment);
        SlotFiller.companions[typeof(Mouth)] = new[] { typeof(AudioSource), typeof(Image) };
        SlotFiller.companions[typeof(MindScannersMazeIntroElement)] = new[] { typeof(Image) };
        SlotFiller.concrete[typeof(AudioDataBase)] = typeof(AudioData);
    }

    public static void Start()
    {
        SceneManager.LoadScene(First);
    }

    static T Root<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    static GameObject Child(Component parent, string name, bool active = true)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        child.SetActive(active);
        return child;
    }

    static void BuildLanguageSelection()
    {
        var selection = Root<PreGameLanguageSelection>("PreGameLanguageSelection");
        selection.selectionPanel = Child(selection, "selectionPanel", false);
    }

    static void BuildCompanyLogos()
    {
        Root<Camera>("Main Camera");
        Root<LogoIntroHandler>("LogoIntroHandler");
    }

    static T Load<T>(string path) where T : Object
    {
        return Resources.Load<T>(path);
    }

    static T Prefab<T>(string name) where T : Component
    {
        var prefab = GameObject.CreateAsset(name);
        prefab.AddComponent<Image>();
        return prefab.AddComponent<T>();
    }

    // A click wired in the scene, as the engine keeps it with the button.
    static void Wire(UIButton button, System.Action onClick)
    {
        SlotFiller.FillObject(button);
        button.AddOnClickEvent(onClick);
    }

    static FaxHandler Fax(Component parent, string name)
    {
        var fax = Child(parent, name).AddComponent<FaxHandler>();
        fax.letterHandler = Child(fax, "letterHandler").AddComponent<LetterHandler>();
        fax.letterHandler.letterTypes = new List<FaxLetter> { Child(fax.letterHandler, "letter").AddComponent<FaxLetter>() };
        return fax;
    }

    static readonly string[] devices =
    {
        "DeviceA_Eye", "DeviceB_Mouth", "DeviceC_Words", "DeviceE_Ear", "DeviceG_Light", "DeviceH_Blood",
        "DeviceM_MindMaze", "DeviceN_Nose", "Device_Cups2", "TreatmentD_CountingDevice", "DeviceT_Pendulum",
        "PersonalityA_SymbolSearch", "StressDeviceA_Heart", "KnowledgeHarvesterDevice", "DeviceConsumable"
    };

    static void BuildTreatment()
    {
        Root<Camera>("Main Camera");
        var gameData = Object.Instantiate(Resources.Load("GameDataManager") as GameObject).GetComponent<GameDataManager>();
        gameData.name = "GameDataManager";
        Root<PatientManager>("PatientManager");
        var audio = Root<AudioHandler>("AudioHandler");
        audio.defaultAudioSource = new List<AudioSource> { audio.gameObject.AddComponent<AudioSource>() };
        Root<MusicHandler>("MusicHandler");

        var ui = Root<MainUIHandler>("MainUIHandler");
        ui.localizedTexts = Load<Texts>("Texts");
        ui.faxHandler = Fax(ui, "faxHandler");
        var start = Root<StartScreenHandler>("StartScreenHandler");
        start.settingsScreen = Child(start, "settingsScreen").AddComponent<SettingsScreen>();
        start.settingsScreen.peakColors = new List<Color> { Color.green, Color.green, Color.red, Color.red };
        Root<Clock>("Clock");
        var tv = Root<TopRightTV>("TopRightTV");
        Root<PatientMonitor>("PatientMonitor");
        var book = Root<BookController>("BookController");
        book.pages = new List<GameObject> { Child(book, "tableOfContent") };
        Root<ResearchScreen>("ResearchScreen");
        Root<DayOverview>("DayOverview").dayCardPrefab = Prefab<DayCard>("DayCard").gameObject;
        Root<ResultScreen>("ResultScreen");
        Root<SymptomPointsBar>("SymptomPointsBar").symptomPointPrfab = Prefab<SymptomPoint>("SymptomPoint").gameObject;
        Root<BottomRightButtonPanel>("BottomRightButtonPanel");
        Root<RadiophonePanel>("RadiophonePanel");
        Root<CoffeeMachine>("CoffeeMachine");
        Root<OutroHandler>("OutroHandler");
        Root<AlarmHandler>("AlarmHandler");

        var events = Root<EventHandler>("EventHandler");
        events.showTutorial = true;
        events.reserachTutorial = Load<EventData>("Events/Tutorial/ResearchTutorial");
        events.experimentTutorial = Load<EventData>("Events/Tutorial/ExperimentTutorial");
        events.symptomTutorial = Load<EventData>("Events/Tutorial/SymptomTutorial");
        events.dayBeforeWallDay = Load<EventData>("Events/DayBeforeWallDay");
        events.eventPacks = new[] { Load<EventPack>("EventPacks/Story") };

        var intro = Root<IntroHandler>("IntroHandler");
        intro.moon = Child(intro, "moon").AddComponent<Image>();
        intro.moon.gameObject.AddComponent<UIButton>();
        intro.fax = Fax(intro, "storyIntroObject");
        intro.storyIntroObject = intro.fax.gameObject;
        intro.introLetterHandler = intro.fax.letterHandler;
        intro.introLetterData = Load<EventData>("Events/IntroLetter");
        intro.introFaxData = Load<EventData>("Events/IntroFax");
        Root<InputHandler>("InputHandler");

        var selector = Root<DeviceSelector>("DeviceSelector");
        selector.deviceCardPrefab = Prefab<DeviceCard>("DeviceCard").gameObject;
        selector.consumableCardPrefab = Prefab<DeviceCard>("ConsumableCard").gameObject;
        selector.devices = new List<Device>();
        foreach (string name in devices)
        {
            var device = (Device)Child(selector, name, false).AddComponent(System.Type.GetType(name + ", Game"));
            device.data = Load<DeviceData>("Devices/" + name);
            selector.devices.Add(device);
        }

        foreach (var data in gameData.allPatients)
            Child(tv, data.name, false).AddComponent<Patient>().data = data;

        var map = Root<MapScreenNew>("MapScreenNew");
        map.patientCardPrefab = Prefab<PatientCard>("PatientCard").gameObject;
        map.markers = new List<LocationMarker>();
        foreach (var location in gameData.allLocations)
        {
            var marker = Child(map, location.name).AddComponent<LocationMarker>();
            Wire(marker.gameObject.AddComponent<UIButton>(), marker.OnClicked);
            marker.location = location;
            map.markers.Add(marker);
        }
        map.homeMarker = map.markers[0];
        map.districts = new List<District>();
        foreach (string district in new[] { "Harbour", "OldTown" })
        {
            var item = Child(map, district).AddComponent<District>();
            item.data = Load<DistrictData>("Districts/" + district);
            map.districts.Add(item);
        }
        BuildTreatmentDevices();
    }

    static void BuildTreatmentDevices()
    {
        Object.FindObjectOfType<BookController>().gameObject.SetActive(false);
        var selector = Object.FindObjectOfType<DeviceSelector>();
        foreach (var patient in Object.FindObjectOfType<TopRightTV>().GetComponentsInChildren<Patient>(true))
        {
            patient.face = Child(patient, "face").AddComponent<Face>();
            patient.face.patient = patient;
            foreach (var device in selector.devices)
            {
                var mount = Child(patient, device.name + "Mount", false).AddComponent(device is DeviceE_Ear ? typeof(MultipartMount) : typeof(Mount));
                ((Mount)mount).device = device.data;
            }
        }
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

        selector.devices.Find(d => d is DeviceConsumable).gameObject.AddComponent<CanvasGroup>();

        var counting = (TreatmentD_CountingDevice)selector.devices.Find(d => d is TreatmentD_CountingDevice);
        counting.symbolContainers = new List<CountingDeviceSymbolParticle>();
        counting.staticNoiseStripes = new List<Image>();
        counting.choiceButtons = new List<UIButton>();
        for (int i = 1; i <= 9; i++)
        {
            var symbol = Child(counting, "symbol" + i).AddComponent<CountingDeviceSymbolParticle>();
            symbol.symbolDisplay = symbol.gameObject.AddComponent<Image>();
            counting.symbolContainers.Add(symbol);
            counting.staticNoiseStripes.Add(Child(counting, "stripe" + i).AddComponent<Image>());
            var choice = Child(counting, "choice" + i).AddComponent<UIButton>();
            int value = i;
            Wire(choice, () => counting.SubmitChoice(value));
            counting.choiceButtons.Add(choice);
        }
        counting.symbolSprites = new List<Sprite> { new Sprite { name = "circle" }, new Sprite { name = "cross" }, new Sprite { name = "star" } };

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
            experiment.cableSockets[i] = Child(experiment, "cableSocket" + i).AddComponent<Bool>();
            experiment.needles.Add(Child(experiment, "needle" + i).AddComponent<NeedleMeter>());
        }
    }

    static UIKnob Knob(Component parent, string name)
    {
        var knob = Child(parent, name);
        knob.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        return knob.AddComponent<UIKnob>();
    }

    static Image CardPart(GameObject card, string name)
    {
        var part = GameObject.CreateAsset(name);
        part.transform.SetParent(card.transform);
        return part.AddComponent<Image>();
    }

    // The card's pointer wiring in the scene: press picks the card up, release drops it where the cursor is.
    class CardPointer : MonoBehaviour
    {
        void Awake()
        {
            var card = GetComponent<DraggableCard>();
            var trigger = gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
            Add(trigger, UnityEngine.EventSystems.EventTriggerType.PointerDown, card.OnMouseDown);
            Add(trigger, UnityEngine.EventSystems.EventTriggerType.Drag, card.OnDrag);
            Add(trigger, UnityEngine.EventSystems.EventTriggerType.PointerUp, card.OnDragEnded);
        }

        static void Add(UnityEngine.EventSystems.EventTrigger trigger, UnityEngine.EventSystems.EventTriggerType type, System.Action action)
        {
            var entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = type };
            entry.callback.AddListener(_ => action());
            trigger.triggers.Add(entry);
        }
    }
}
