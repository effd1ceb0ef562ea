/*
 * Shared Boolean flags, each starting false, that any code can read or set through the type
 * without creating an instance.
 */
using System;

namespace SkyBook
{
    /// <summary>
    /// Every field is static, so instances carry no data and all state lives on the type.
    /// </summary>
    public struct FormFocus
    {
        public static Boolean mfFocused = false;
        public static Boolean flfFocused = false;
        public static Boolean ibfFocused = false;
        public static Boolean alfFocused = false;
        public static Boolean freqFocused = false;
        public static Boolean fsfsFocused = false;
        public static Boolean pfFocused = false;
        public static Boolean wfFocused = false;
    }
}
