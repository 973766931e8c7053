namespace EpicServerCore
{
    /// <summary>
    /// Where the rules engine reads its data: card XML by card name, the shared refs document,
    /// and other XML or text resources by path.
    /// </summary>
    public interface IXmlLoader
    {
        string LoadCard(string card);

        string LoadRefs();

        string LoadXml(string filePath);

        string LoadTxt(string filePath);
    }
}
