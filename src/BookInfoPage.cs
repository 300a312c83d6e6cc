/*
 * On each enable, rebuilds the attached Text from the info bits whose requirements all evaluate
 * true, writing each as translated title and description.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BookInfoPage : MonoBehaviour
{
    public List<BookInfoBitData> info;

    private void OnEnable() 
    {
        var text = GetComponent<Text>();
        text.text = "";
        foreach (var bit in info) {
            // TrueForAll is true on an empty list, so bits without requirements are always shown;
            // blank lines separate bits.
            if (bit.requiredToShow.TrueForAll(r => r.Evaluate()))
            {
                if (!string.IsNullOrEmpty(text.text)) 
                {
                    text.text += "\n\n";
                }
                text.text += $"{bit.title.Translation()}\n{bit.description.Translation()}";
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
