/*
 * Maps a scope name to the C# receiver written before a member. "" gives none, "View" gives
 * "this.View", a Behavior element gives "this", and any other name stays as written. A name
 * missing from ElementsType throws KeyNotFoundException.
 */
using NorsaVia.Utils;
using System;
using System.Collections.Generic;

namespace NorsaVia.Translators.CSharp
{
    internal static class Scope
    {
        public static String Translate(Dictionary<String, ElementType> ElementsType, String Scope)
        {
            if (Scope == "")
                return "";
            else
            {
                if (Scope == "View")
                    return "this.View";
                else
                {
                    if (ElementsType[Scope] == ElementType.Behavior)
                        return "this";
                    else
                        return Scope;
                }
            }
        }
    }
}
