/*
 * Attribute placed on modifier classes to give each one a name, which is read-only through Name.
 */
using System;

namespace UnityEngine.UI.ProceduralImage {
    [AttributeUsage(AttributeTargets.Class)]
    public class ModifierID : Attribute {
        public ModifierID(string name) {
            this.name = name;
        }

        string name;
        public string Name {
            get {
                return this.name;
            }
        }
    }
}
