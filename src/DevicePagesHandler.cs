/*
 * Each time it is enabled, adds this chapter's unlocked devices that are not in the book yet.
 * Every new device page goes into controller.pages after the chapter's list page and its existing
 * device pages. An info box linking to it is placed in a column of a device list page, and new
 * list pages are created and inserted when the columns run out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DevicePagesHandler : MonoBehaviour
{

    public DeviceData.DeviceType typesInThisChapter;

    public List<BookListPage> deviceListPages;

    public BookController controller;
    public GameObject deviceListPage;
    public GameObject menuEntryPrefab;
    public GameObject deviceListPrefab;
    public GameObject deviceListInfoBoxPrefab;
    public List<DevicePage> allDevices;
    public List<DevicePage> devicesInBook;

    public Transform menuEntryParent;
    public Transform pagesParent;


    void OnEnable()
    {
        CreatePages();
    }

    void CreatePages()
    {
        int indexOfListPage = controller.pages.IndexOf(deviceListPage);

        int numberOfDevicePages = controller.pages.Count(p => p.GetComponent<DevicePage>() && p.GetComponent<DevicePage>().data.type == typesInThisChapter);
        // Insert position starts just past the list page and the device pages of this chapter
        // already in the book.
        int indexOfNextItem = indexOfListPage + numberOfDevicePages + 1;
        foreach (var device in allDevices)
        {
            //Can not be already Part of the book and should only insert unlocked devices
            bool deviceAlreadyAdded = controller.pages.Find(p => p.GetComponent<DevicePage>()?.data == device.data);
            bool deviceIsUnlocked = GameDataManager.Instance.GetDevice(device.data).unlocked;
            if (!deviceAlreadyAdded && deviceIsUnlocked)
            {
                // Info box slot: slot/2 is the list page and slot%2 its column; with 0–2 devices
                // already listed the slot is 0, with 3–6 it is 1 (page 0, second column), with 7
                // it is 2 (page 1, first column).
                int index = (devicesInBook.Count + 1) / 4;
                if (index / 2 >= deviceListPages.Count)
                {
                    //Add new device list page
                    var newDeviceListPageO = Instantiate(deviceListPrefab, pagesParent);
                    deviceListPages.Add(newDeviceListPageO.GetComponent<BookListPage>());

                    int indexOfFirstDeviceListPage = controller.pages.IndexOf(deviceListPages[0].gameObject);
                    // New list pages go after the existing ones, counted from the first list page,
                    // and push the device-page insert position back by one.
                    controller.pages.Insert(index / 2 + indexOfFirstDeviceListPage, newDeviceListPageO);
                    indexOfNextItem++;
                }

                //Insert new device page
                devicesInBook.Add(device);
                var devicePageO = device.gameObject;
                controller.pages.Insert(indexOfNextItem, devicePageO);
                controller.OnPageInserted();
                indexOfNextItem++;

                //Create menu entryt
                var deviceInfoBox = Instantiate(deviceListInfoBoxPrefab, deviceListPages[index / 2].columns[index % 2]).GetComponent<DeviceInfoBox>();
                deviceInfoBox.Init(device.data, devicePageO);
                deviceInfoBox.transform.SetAsLastSibling();
            }
        }
    }
}
