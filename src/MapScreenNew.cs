/*
 * Extends the map screen with district highlighting, one card per visitable patient, a line from
 * the current marker to the selected one, and a 0.5 second pan that centres the map on a clicked
 * marker. Clicking a card finds the patient's marker and takes the same OnMarkerClicked path as a
 * marker click, which refreshes the highlights, the travel line, the card selection and the pan.
 * FokusOnLocation and StopTween share currentTween, so a new pan stops the running one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapScreenNew : MapScreenBase {
    public List<District> districts;
    public AnimationCurve tweenCurve;
    public List<PatientCard> patientCards;
    public ScreenShutHandler cardPanel;
    public Transform cardHolder;
    public GameObject patientCardPrefab;
    public LocationDescriptionPanel decsriptionPanel;
    public Image travelLine;
    private Coroutine currentTween;
    public Material highlightedDistrict;
    public Material notHighlightedDistrict;

    void Awake() {

    }

    public void UpdateDistrictHighlights() {
        if(currentLocation == null) {
            return;
        }
        int current = currentLocation.location.district.index;
        // -1 stands for no selection, so only the current district is highlighted.
        int to = (newLocation == null) ? -1 : newLocation.location.district.index;
        foreach (var d in districts) {
            SetDistrictHighlighted(d, (current == d.data.index || to == d.data.index));
        }
    }

    public void SetDistrictHighlighted(District district, bool highlighted = true) {
        district.display.material = highlighted ? highlightedDistrict : notHighlightedDistrict;
        if(highlighted) {
            // Highlighted districts move to the end of their sibling list so they draw over the
            // unhighlighted ones.
            district.display.transform.SetAsLastSibling();
        }
    }

    public override void UpdateMarkers() {
        base.UpdateMarkers();
        UpdateDistrictHighlights();
        // Cards are matched to patients by data reference. A card is destroyed when its patient
        // stops being visitable, created when a visitable patient has none, and refreshed
        // otherwise.
        foreach (var patient in GameDataManager.Instance.PatientStats) {
            PatientCard card = patientCards.Find(c => c.data == patient.data);
            if (card != null && !patient.AvailableForVisit) {
                patientCards.Remove(card);
                Destroy(card.gameObject);
            }
            else if(patient.AvailableForVisit) {
                if(card == null) {
                    var instance = Instantiate(patientCardPrefab, cardHolder);
                    instance.GetComponent<PatientCard>().SetUp(patient.data);
                    patientCards.Add(instance.GetComponent<PatientCard>());
                }
                else {
                    card.SetUp(patient.data);
                }
            }
        }
    }

    public override void OnMarkerClicked(LocationMarker marker, PatientStats patientToShow = null, bool allowTravelButton = true) {
        base.OnMarkerClicked(marker, patientToShow, allowTravelButton);
        UpdateDistrictHighlights();
        // The travel line shows only when travel is allowed and a current location exists;
        // otherwise it is hidden.
        if (allowTravelButton && currentLocation != null && marker != null) {
            ShowTravelRoute(marker);
        }
        else {
            travelLine.gameObject.SetActive(false);
        }
        FokusOnLocation(marker);

        marker.GetComponent<UIButton>().Select();
        var shownPatient = patientToShow ?? marker.FindPatientOnThisLocation;
        // When a visitable patient is shown, every card is deselected and given its disabled
        // material, then the cards of patients at this marker's location are reselected with the
        // normal material; otherwise all cards are reset.
        if (shownPatient != null && shownPatient.AvailableForVisit) {
            foreach (var card in patientCards) {
                card.SetSelected(false);
                card.button.normalMaterial = ((shownPatient.AvailableForVisit) ? card.button.disabledMaterial: null);
                if (GameDataManager.Instance.GetPatient(card.data).currentLocationID == marker.location.uniqueIdentifier) {
                    card.SetSelected(true);
                    card.button.normalMaterial = null;
                }
            }
        }
        else {
            foreach (var card in patientCards) {
                card.SetSelected(false);
                card.button.normalMaterial = null;
            }
        }

    }

    /// <summary>
    /// Anchors the line at the current marker, rotates it toward the target and stretches it to the
    /// distance, so a vector of (30, 40) gives a length of 50 at about 53.1 degrees.
    /// </summary>
    private void ShowTravelRoute(LocationMarker endLocation) {
        travelLine.gameObject.SetActive(true);
        travelLine.transform.localPosition = currentLocation.transform.localPosition;
        Vector2 v = endLocation.transform.localPosition - currentLocation.transform.localPosition;
        float dist = v.magnitude;
        float atan = Mathf.Atan2(v.y, v.x);
        travelLine.transform.SetLocalEulerZAngle(atan * 180 / Mathf.PI);
        (travelLine.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, dist);

        // Each SetAsLastSibling call lands above the previous ones, so from bottom to top the
        // order is line, dot, end marker, current marker, then arrows; only the two route markers
        // keep their borders.
        travelLine.transform.SetAsLastSibling();
        HideAllBorders();
        travelDot.transform.SetAsLastSibling();
        endLocation.border?.gameObject.SetActive(true);
        endLocation.transform.SetAsLastSibling();
        currentLocation.border?.gameObject.SetActive(true);
        currentLocation.transform.SetAsLastSibling();
        foreach(var arrow in activeLocationArrows) {
            arrow.transform.SetAsLastSibling();
        }
    }

    public void OnPatientCardClicked(PatientData data, bool showTravelButton = true) {
        LocationData patientLocation = GameDataManager.Instance.GetPatient(data).currentLocation;
        var marker = markers.Find(m => m.location == patientLocation);
        // The description panel is hidden here; FokusOnLocation shows it again for the clicked
        // marker's location.
        decsriptionPanel.Hide();
        OnMarkerClicked(marker, GameDataManager.Instance.GetPatient(data), showTravelButton);
    }

    /// <summary>
    /// With no marker or no location, the callback runs at once and null is returned. Otherwise the
    /// caller's callback runs first, then currentTween is cleared and the Draggable drag is ended
    /// and its velocity reset; OnDragStarted is called before the tween, so the drag state brackets
    /// it.
    /// </summary>
    YieldInstruction FokusOnLocation(LocationMarker location, System.Action onTweenCompleted = null) {
        if(location == null || location.location == null) {
            if(onTweenCompleted != null) {
                onTweenCompleted();
            }
            return null;
        }
        decsriptionPanel.Show(location.location);
        StopTween();
        
        onTweenCompleted += () => { currentTween = null; };
        onTweenCompleted += map.GetComponent<Draggable>().OnDragEnded;
        onTweenCompleted += map.GetComponent<Draggable>().ResetVelocity;

        map.GetComponent<Draggable>().OnDragStarted();
        
        currentTween = map.GetComponent<Image>().TweenPosition(map.transform.position, ComputeLocationCenterPosition(location), 0.5f, 
            curve: tweenCurve, onComplete: onTweenCompleted) as Coroutine;

        return currentTween;
    }

    /// <summary>
    /// Negates the marker's local position, scales it by the map's x scale and offsets it by (-40,
    /// 40). A marker at (100, -50) with scale 2 gives (-240, 140), which is truncated to whole
    /// units and keeps the map's z.
    /// </summary>
    Vector3 ComputeLocationCenterPosition(LocationMarker location) {
        Vector3 target = -location.transform.localPosition * map.transform.localScale.x + new Vector3(-40, 40, 0); //Position the target to center in the map + add a small offset to position the map a bit to the right of the screen's middle
        target = new Vector3((int)target.x, (int)target.y, (int)map.transform.position.z);
        return target;
    }
    /// <summary>
    /// The coroutine is stopped through the map's Image, the component the tween was started on.
    /// </summary>
    public void StopTween() {
        if (currentTween != null) {
            map.GetComponent<Image>().StopCoroutine(currentTween);
        }
    }

    void setMapPosition(Vector3 progress) {        
        
    }
}
