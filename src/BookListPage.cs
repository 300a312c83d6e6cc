/*
 * Holds the column transforms that list entries are placed under.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BookListPage : MonoBehaviour
{
    public List<Transform> columns;
}
