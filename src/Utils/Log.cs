/*
 * Static logging shorthands over Unity's Debug class. W logs warnings and E logs errors, and their
 * args overloads use string.Format-style placeholders. The D overload with a context object logs
 * formatted text tied to that object in the console.
 */
using System;
using UnityEngine;

namespace Utils
{
    public static class Log
    {
        public static void D(string s)
        {
        }

        public static void D(string s, params object[] args)
        {
        }

        public static void W(string s)
        {
            Debug.LogWarning(s);
        }

        public static void W(string s, params object[] args)
        {
            Debug.LogWarningFormat(s, args);
        }

        public static void E(string s)
        {
            Debug.LogError(s);
        }

        public static void E(string s, params object[] args)
        {
            Debug.LogErrorFormat(s, args);
        }

        /// <summary>
        /// The text is formatted before logging. A placeholder index with no matching argument
        /// makes String.Format throw a FormatException.
        /// </summary>
        public static void D(UnityEngine.Object context, string text, params object[] args)
        {
            Debug.Log(String.Format(text, args), context);
        }
    }
}
