namespace qualenia.uxml {
using System.Xml;
using UnityEngine;

/// <summary>
/// Hooks that let a component on the UxmlContext's object alter the markup or the generated
/// objects.
/// </summary>
public abstract class UxmlCustomProcessor : MonoBehaviour {
    /// <summary>
    /// Called just prior to Uxml.Generate in UxmlBrowser.
    /// Note that in order for custom processors to be effective, they must have a UxmlContext
    /// in gameObject.GetComponents. That interface contains the prefabs and sprites that
    /// Uxml.Generate is able to instantiate.
    /// </summary>
    public virtual void PreprocessUxml(UxmlContext ctx, XmlElement root) {}
    public virtual void ProcessElement(UxmlContext ctx, GameObject go, XmlElement xe) {}
    public virtual void PostProcessElement(UxmlContext ctx, GameObject go, XmlElement xe) {}
    /// <summary>
    /// Called just after Uxml.Generate in UxmlBrowser.
    /// </summary>
    public virtual void PostprocessUxml(UxmlContext ctx, XmlElement root) {}
};
}
