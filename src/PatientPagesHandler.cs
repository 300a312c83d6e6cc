/*
 * Builds the book's patient section. For each patient declared sane or insane that has no page
 * yet, it creates a patient page and inserts it into the BookController's page list after the
 * existing patient pages. It also adds a matching entry to a patient list page, creating further
 * list pages as needed. It runs each time the handler is enabled, and patients who already have a
 * page are skipped, so repeated runs add only new ones. It also owns the single writing sound
 * shared by all patient pages.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PatientPagesHandler : MonoBehaviour
{
    public BookController controller;
    public List<BookListPage> patientListPages;
    public List<PatientPage> patientPages;
    public GameObject patientPagePrefab;
    public GameObject patientListPrefab;
    public GameObject patientListInfoBoxPrefab;
    public Transform pagesParent;
    public Transform patientNameMenuEntryParent;
    public Transform patientNameMenuEntryParent2;
    public AudioSource writingSound;

    private void OnEnable()
    {
        CreatePatientPages();
    }

    public void SetWritingSound(bool active)
    {
        // The clip is started once and then left playing; on and off only change the volume, so
        // repeated toggling does not restart it.
        if (!writingSound.isPlaying)
        {
            writingSound.Play();           
        }
        writingSound.volume = active ? 1 : 0;
    }

    void CreatePatientPages()
    {
        var patientsInOrder = GameDataManager.Instance.PatientStats.FindAll(p => p.DeclaredSaneOrInsane);
        patientsInOrder.Sort();

        int lastListPageIndex = controller.pages.IndexOf(patientListPages[patientListPages.Count - 1].gameObject);
        int numberOfPatientPages = controller.pages.Count(p => p.GetComponent<PatientPage>());

        // First free slot after the existing patient pages, which are taken to follow the last
        // list page directly: a last list page at index 3 with 2 patient pages gives 6.
        int pageIndex = lastListPageIndex + numberOfPatientPages + 1;

        foreach (var stats in patientsInOrder)
        {
            // Unity's implicit bool check on the found page skips patients who already have one.
            if (controller.pages.Find(p => p.GetComponent<PatientPage>()?.data == stats.data))
                continue;

            // Add if more pages necessary
            int patientIndex = patientPages.Count;
            // Six entries per column and two columns per list page. A patientIndex of 12 (the
            // thirteenth patient) gives column 2, which is list page 1, column 0.
            int columnIndex = patientIndex / 6;
            if (columnIndex / 2 >= patientListPages.Count)
            {
                var listPage = Instantiate(patientListPrefab, pagesParent);
                patientListPages.Add(listPage.GetComponent<BookListPage>());
                int firstListPageIndex = controller.pages.IndexOf(patientListPages[0].gameObject);
                // The new list page goes directly after the earlier list pages, which pushes every
                // patient page one place back, hence the increment of pageIndex.
                controller.pages.Insert(columnIndex / 2 + firstListPageIndex, listPage);
                pageIndex++;
            }

            var page = Instantiate(patientPagePrefab, pagesParent);
            var patientPage = page.GetComponent<PatientPage>();
            patientPages.Add(patientPage);
            patientPage.data = stats.data;
            patientPage.handler = this;
            patientPage.SetUp();
            controller.pages.Insert(pageIndex, page);
            controller.OnPageInserted();
            pageIndex++;
            
            // A patient index of 7 gives column 1, so the entry goes into list page 0, column 1;
            // SetAsLastSibling keeps entries in the order they are created.
            var patientInfoBox = Instantiate(patientListInfoBoxPrefab, patientListPages[columnIndex / 2].columns[columnIndex % 2]).GetComponent<PatientInfoBox>();
            patientInfoBox.Init(stats, page);
            patientInfoBox.transform.SetAsLastSibling();
        }
    }
}
