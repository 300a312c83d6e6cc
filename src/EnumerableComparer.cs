using System.Collections.Generic;

/// <summary>A comparer for IEnumerable's</summary>
public class EnumerableComparer<T>: IComparer<IEnumerable<T>>
{
    /// <summary>The comparer for the contained type</summary>
    private IComparer<T> comp;

    /// <summary>Initializes a new instance of the EnumerableComparer class</summary>
    public EnumerableComparer(): 
        this(Comparer<T>.Default)
    {

    }

    /// <summary>Initializes a new instance of the EnumerableComparer class</summary>
    /// <param name="comparer">The comparer for the contained type</param>
    public EnumerableComparer(IComparer<T> comparer)
    {
        comp = comparer;
        
    }

    /// <summary>Compares two values of type IEnumerable{T} and tell which one is bigger</summary>
    /// <param name="x">The first value to compare</param>
    /// <param name="y">The second value to compare</param>
    /// <returns>-1 if y is bigger, 0 if they are equal and 1 otherwise</returns>
    public int Compare(IEnumerable<T> x, IEnumerable<T> y)
    {
        using(var e1 = x.GetEnumerator())
        using (var e2 = y.GetEnumerator())
        {
            bool m1, m2;

            int temp;
            
            do
            {
                m1 = e1.MoveNext();
                m2 = e2.MoveNext();

                if (!(m1 || m2))
                    return 0;
                if (!m1)
                    return -1;
                if (!m2)
                    return 1;

                // The first non-zero result of the element comparer is returned as is.
                temp = comp.Compare(e1.Current, e2.Current);
            }
            while (temp == 0);

            return temp;
        }

    }
}
