using System.Collections;
using UnityEngine;
using System;
public static class CoroutineUtils
{
    /// <summary>
    /// Starts a coroutine that runs an enumerator that could throw an exception
    /// The done action is passed any exception that was thrown from the enumerator when it completes e.g. done(null)
    /// </summary>
    public static Coroutine StartThrowingCoroutine(this MonoBehaviour monoBehaviour, IEnumerator enumerator, Action<Exception> done)
    {
        return monoBehaviour.StartCoroutine(RunThrowingIterator(enumerator, done));
    }

    /// <summary>
    /// Returns an iteratator that calls the passed action back when it completes with an exeption that was thrown
    /// e.g. done(null)
    /// </summary>
    public static IEnumerator RunThrowingIterator(IEnumerator enumerator, Action<Exception> done)
    {
        while (true)
        {
            System.Object current;

            // MoveNext sits in the try because C# forbids yield return inside a try with a catch.
            // Current is stored and yielded outside.
            try
            {
                if (!enumerator.MoveNext())
                {
                    break;
                }

                current = enumerator.Current;
            }
            catch (Exception ex)
            {
                // The exception goes to done instead of being rethrown, and the coroutine ends.
                done(ex);
                yield break;
            }

            yield return current;
        }

        // Null means the enumerator finished without throwing.
        done(null);
    }
}
