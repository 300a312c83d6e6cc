// The game's scenes, built the way the engine would load them: root objects of the game's own classes; SlotFiller blanks the rest.
using System.Collections.Generic;
using System.Reflection;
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
        BuildExtras();
    }

    static void BuildExtras()
    {
        void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
        BookListPage ListPage(BookController book, string name)
        {
            var page = Child(book, name, false).AddComponent<BookListPage>();
            page.columns = new List<Transform> { Child(page, "column0").transform, Child(page, "column1").transform };
            book.pages.Add(page.gameObject);
            return page;
        }

        SlotFiller.companions[typeof(UIButton)] = new[] { typeof(Text) };
        SlotFiller.companions[typeof(ResearchButton)] = new[] { typeof(UIButton) };
        SlotFiller.companions[typeof(CostButton)] = new[] { typeof(UIButton) };
        var gameData = Object.FindObjectOfType<GameDataManager>();
        Object.FindObjectOfType<BottomRightButtonPanel>().flipper = new PanelFlipper { tweenCurve = AnimationCurve.Linear(0, 0.1f, 1, 1) };

        var start = Object.FindObjectOfType<StartScreenHandler>();
        start.mainScreenShutter = Child(start, "mainScreenShutter").AddComponent<ScreenShutHandler>();
        Set(start.mainScreenShutter, "isOpenFromStart", true);

        var research = Object.FindObjectOfType<ResearchScreen>();
        var tabs = new List<ResearchTab>();
        foreach (var type in new[] { DeviceData.DeviceType.Treatment, DeviceData.DeviceType.Special, DeviceData.DeviceType.Consumable })
        {
            var tab = Child(research, type + "Tab").AddComponent<ResearchGridTab>();
            Set(tab, "deviceType", type);
            tab.deviceCardPrefab = tab.consumableCardPrefab = Prefab<DeviceCard>(type == DeviceData.DeviceType.Consumable ? "ShopCard" : type + "Card").gameObject;
            tab.shopSlotPrefab = Prefab<ShopSlot>("ShopSlot").gameObject;
            tabs.Add(tab);
        }
        Set(research, "panels", tabs);
        research.gameObject.SetActive(false);

        var book = Object.FindObjectOfType<BookController>();
        foreach (var type in new[] { DeviceData.DeviceType.Treatment, DeviceData.DeviceType.Special })
        {
            var chapter = Child(book, type + "Pages").AddComponent<DevicePagesHandler>();
            chapter.typesInThisChapter = type;
            chapter.controller = book;
            chapter.deviceListPages = new List<BookListPage> { ListPage(book, type + "List") };
            chapter.deviceListPage = chapter.deviceListPages[0].gameObject;
            chapter.deviceListInfoBoxPrefab = Prefab<DeviceInfoBox>("DeviceInfoBox").gameObject;
            chapter.allDevices = new List<DevicePage>();
            foreach (var data in gameData.allDevices)
            {
                if (data.type != type)
                    continue;
                var page = Child(book, data.name, false).AddComponent<DevicePage>();
                page.data = data;
                chapter.allDevices.Add(page);
            }
        }
        var patients = Child(book, "PatientPages").AddComponent<PatientPagesHandler>();
        patients.controller = book;
        patients.patientListPages = new List<BookListPage> { ListPage(book, "PatientList") };
        patients.patientPagePrefab = Prefab<PatientPage>("PatientPage").gameObject;
        patients.patientPagePrefab.SetActive(false);
        patients.patientListInfoBoxPrefab = Prefab<PatientInfoBox>("PatientInfoBox").gameObject;
        patients.pagesParent = book.transform;
        var districts = Child(book, "DistrictList", false).AddComponent<DistrictsListHandler>();
        districts.textMenuItemPrefab = Prefab<BookTextMenuItem>("DistrictItem").gameObject;
        var info = Child(book, "DistrictInfo", false);
        info.AddComponent<Text>();
        info.AddComponent<BookInfoPage>().info = new List<BookInfoBitData> { Load<BookInfoBitData>("Book/Harbour"), Load<BookInfoBitData>("Book/OldTown") };
        districts.infoPage = info;
        book.pages.Add(districts.gameObject);
        book.pages.Add(info);
        book.gameObject.SetActive(false);

        var coffee = Object.FindObjectOfType<CoffeeMachine>();
        coffee.coffeeCupCombined = Child(coffee, "coffeeCup");
        Wire(coffee.coffeeCupCombined.AddComponent<UIButton>(), coffee.OnCoffeeCupClicked);
        coffee.gameObject.SetActive(false);
        var events = Object.FindObjectOfType<EventHandler>();
        events.eventPacks = new[] { events.eventPacks[0], Load<EventPack>("EventPacks/Extras") };
    }
}
