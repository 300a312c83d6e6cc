using UnityEngine;
using UnityEngine.UI;

public class OverloadManager : MonoBehaviour
{
    public Image personality;
    public Sprite noPersonalityIcon;
    public Sprite personalityIcon;
    
    /// <summary>
    /// A static copy of the toggle, refreshed every frame, so it can be read without a reference.
    /// </summary>
    public static bool superCharged;
    public Toggle superCharge;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        superCharged = superCharge.isOn;
        // Switches to the empty icon whenever the current patient has zero personality points, and
        // back to the normal icon otherwise.
        if(GameDataManager.Instance.currentPatient.personalityPoints == 0)
        {
            personality.sprite = noPersonalityIcon;
        }
        else
        {
            personality.sprite = personalityIcon;
        }
    }
}
