/*
 * Turns a scope name into the Java receiver text placed before a dot, or into nothing for the
 * empty scope.
 */
using NorsaVia.Utils;
using System.Collections.Generic;

namespace NorsaVia.Translators.Java
{
    static class Scope
    {
        public static string Translate(Dictionary<string,ElementType> ElementsType, string Scope)
        {
            if (Scope == "")
                return "";
            if (Scope == "View")
                return "this.View";
            // A name missing from ElementsType throws KeyNotFoundException; non-Behavior kinds
            // keep their own name.
            if (ElementsType[Scope] == ElementType.Behavior)
                return "this";
            return Scope;
        }
    }
}
