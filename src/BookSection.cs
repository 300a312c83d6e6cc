/*
 * Abstract base for book sections: subclasses supply the page count and both turn methods. Setting
 * currentPageIndex records the old value in _previousPageIndex.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class BookSection : MonoBehaviour
{
    int _currentPageIndex;
    int _previousPageIndex;
    protected int currentPageIndex 
    { 
        get {
            return _currentPageIndex;
        }
        set {
            _previousPageIndex = _currentPageIndex;
            _currentPageIndex = value;
        }
    }

    public abstract bool ShowNextPage();
    public abstract bool ShowPrevPage();
    public abstract int NumberOfPages();
}
