/*
 * Runs a one-shot coffee cutscene as a coroutine. Show activates the object, so OnEnable resets
 * the cup, shutters, platform and both animations to their start poses, then starts DoFlow and
 * returns its Coroutine so a caller can wait on the whole sequence. DoFlow closes mainPart, opens
 * the shutters, raises the platform, plays the radiophone mouth and the pour, then blocks until
 * OnCoffeeCupClicked hides the combined cup before adding time and reopening mainPart. It ends by
 * deactivating itself, so OnDisable stops the animations and puts the radiophone face back to
 * neutral.
 */
using UnityEngine;
using UnityEngine.UI;
using static TweenExtension;

public class CoffeeMachine : MonoBehaviour
{
    public ScreenShutHandler mainPart;

    public Image shutterLeft;
    public Image shutterRight;
    public Image platform;

    public SimpleSpriteAnimation coffeeInPhone;
    public SimpleSpriteAnimation coffeeStream;
    public Image coffeInCup;

    public GameObject coffeeCupCombined;
    public GameObject coffeeCupParts;

    public AudioInfo platformRisingAudio;
    public AudioInfo mechanicalAudio;
    public AudioInfo smallMechanicalAudio;
    public AudioInfo coffeeAudio;
    public AudioInfo coffeeRecievedAudio;
    public AudioInfo drinkCoffeeAudio;

    private void OnEnable()
    {
        coffeeCupParts.SetActive(true);
        coffeeCupCombined.SetActive(false);

        coffeeInPhone.gameObject.SetActive(true);
        coffeeInPhone.SetCurrentFrame(0);

        coffeeStream.SetCurrentFrame(0);

        // These start offsets equal the from values of the tweens in DoFlow, so nothing jumps when
        // a tween begins.
        coffeInCup.transform.SetLocalYPossition(-15f);
        platform.transform.SetLocalYPossition(-100f);

        shutterLeft.transform.SetLocalXPossition(-32f);
        shutterRight.transform.SetLocalXPossition(32f);
    }

    public YieldInstruction Show()
    {
        gameObject.SetActive(true);
        return StartCoroutine(DoFlow());
    }

    private System.Collections.IEnumerator DoFlow()
    {
        MainUIHandler.Instance.bottomRightButtonPanel.ShowNothing();
        yield return new WaitForSeconds(0.5f);
        MainUIHandler.Instance.ShowRadiophonePanel(true);
        MainUIHandler.Instance.radiophoneMouth.SetExpression(Face.Expression.Neutral, true);

        yield return mainPart.Close();

        yield return new WaitForSeconds(0.35f);

        smallMechanicalAudio.Play(1f, 1.5f);
        // The left tween is not awaited; both shutters move for the same 0.4 s, so yielding on the
        // right one waits for both.
        shutterLeft.TweenLocalPosition(new Vector3(-32f, 0f, 0f), new Vector3(-97f, 0f, 0f), 0.4f);
        yield return shutterRight.TweenLocalPosition(new Vector3(32f, 0f, 0f), new Vector3(97f, 0f, 0f), 0.4f);

        platformRisingAudio.Play();
        // Not awaited: the 3.5 s rise keeps going while the mouth animation starts 0.75 s later.
        platform.TweenLocalPosition(new Vector3(0, -100f, 0f), Vector3.zero, 3.5f);
        yield return new WaitForSeconds(0.75f);

        MainUIHandler.Instance.radiophoneMouth.AdvanceAnimation();
        yield return new WaitForSeconds(MainUIHandler.Instance.radiophoneMouth.animationSpeed);
        MainUIHandler.Instance.radiophoneMouth.AdvanceAnimation();
        yield return new WaitForSeconds(0.5f);
        MainUIHandler.Instance.radiophoneMouth.AdvanceAnimation();
        yield return new WaitForSeconds(MainUIHandler.Instance.radiophoneMouth.animationSpeed);
        MainUIHandler.Instance.radiophoneMouth.AdvanceAnimation();
        // After four manually advanced frames the mouth is reset before the pour starts.
        MainUIHandler.Instance.radiophoneMouth.ResetAnimation();

        coffeeAudio.Play();
        coffeeInPhone.SetCurrentFrame(0);
        coffeeInPhone.Resume();
        yield return new WaitForSeconds(0.55f);

        coffeeStream.SetCurrentFrame(0);
        coffeeStream.Resume();
        yield return new WaitForSeconds(0.75f);

        // The coffee level rises 30 units, from -15 to 15, over 1.25 s.
        yield return coffeInCup.TweenLocalPosition(new Vector3(0f, -15f, 0f), new Vector3(0f, 15f, 0f), 1.25f);

        coffeeCupParts.SetActive(false);
        coffeeCupCombined.SetActive(true);
        coffeeCupCombined.transform.localPosition = Vector3.zero;

        // Started separately so the happy face plays while the click wait below runs; as a
        // coroutine of this object it stops if the object is deactivated.
        StartCoroutine(DoHappyRadioPhoneAfter());

        MainUIHandler.Instance.SetInputRegions(false, false, true);

        // Only hiding coffeeCupCombined, as OnCoffeeCupClicked does, lets the sequence continue;
        // without a click it waits indefinitely.
        yield return new WaitWhile(() => coffeeCupCombined.gameObject.activeInHierarchy);

        yield return new WaitForSeconds(1f);
        GameDataManager.Instance.AddTime(10);

        yield return new WaitForSeconds(1f);

        mechanicalAudio.Play();

        yield return mainPart.Open();
        gameObject.SetActive(false);
    }

    private System.Collections.IEnumerator DoHappyRadioPhoneAfter()
    {
        yield return new WaitForSeconds(0.5f);
        coffeeRecievedAudio.Play();
        MainUIHandler.Instance.radiophoneMouth.SetExpression(Face.Expression.Happy, true);
        yield return new WaitForSeconds(1f);
        MainUIHandler.Instance.radiophoneMouth.SetExpression(Face.Expression.Neutral, true);
    }

    private void OnDisable()
    {
        coffeeInPhone.gameObject.SetActive(false);
        coffeeInPhone.Stop();
        coffeeStream.Stop();

        MainUIHandler.Instance.radiophoneMouth.SetExpression(Face.Expression.Neutral, true);
    }

    public void OnCoffeeCupClicked()
    {
        drinkCoffeeAudio.Play();
        coffeeCupCombined.gameObject.SetActive(false);
    }
}
