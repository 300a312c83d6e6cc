// The game's scenes, built the way the engine would load them: root objects of the game's own classes; SlotFiller blanks the rest.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
    public const string First = "LanguageSelection";

    public static void Register()
    {
        SceneManager.RegisterScene(First, BuildLanguageSelection);
        SceneManager.RegisterScene("CompanyLogos", BuildCompanyLogos);
        SceneManager.RegisterScene("Treatment", BuildTreatment);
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

    static void BuildTreatment()
    {
        Root<Camera>("Main Camera");
        Object.Instantiate(Resources.Load("GameDataManager") as GameObject);
    }
}
