/*
 * After each frame's updates, shows or hides an alternative object. The non-default state applies
 * only when every requirement evaluates true, and an empty list counts as all met.
 * alternativeIsDefault decides which state is the default.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PatientWithAlternative : MonoBehaviour
{
    public bool alternativeIsDefault;
    public GameObject alternative;

    public List<Requirement> requirementsToShowNonDefault;

    private void LateUpdate()
    {
        bool showAlternative = !alternativeIsDefault;

        foreach (Requirement requirement in requirementsToShowNonDefault)
        {
            if (!requirement.Evaluate())
            {
                showAlternative = alternativeIsDefault;
                break;
            }
        }

        alternative.SetActive(showAlternative);
    }
}
