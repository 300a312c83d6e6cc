using UnityEngine;
using UnityEngine.UI;

public class MindMap : MonoBehaviour
{
    public float size;

    public UIProgressBar symptom;
    public UIProgressBar personality;
    public Image indicator;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Centres each 0–1 fill on zero. A fill of 0.5 gives 0, and a fill of 1 with size 100
        // gives +50.
        indicator.transform.localPosition = new Vector2((symptom.shadow.fillAmount - 0.5f) * size, (personality.shadow.fillAmount - 0.5f) * size);
    }
}
