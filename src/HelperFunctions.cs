/*
 * Static helpers: one returns the calling method's name from the stack trace, the other finds a
 * named object in a GameObject's hierarchy.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

using UnityEngine;

public class HelperFunctions : MonoBehaviour
{
    /// <summary>
    /// NoInlining keeps this method in its own stack frame, so frame 1 is its caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetCurrentMethod()
    {
        StackTrace s = new StackTrace();
        StackFrame st = s.GetFrame(1);

        return st.GetMethod().Name;
    }


    public static GameObject GetChildGameObject(GameObject fromGameObject, string withName)
    {
        // Includes the root itself and, by default, only active children; the first match is
        // returned, or null.
        var allTransforms = fromGameObject.GetComponentsInChildren<Transform>();

        foreach (var to in allTransforms)
        {
            if (to.gameObject.name == withName)
                return to.gameObject;
        }

        return null;
    }

}
