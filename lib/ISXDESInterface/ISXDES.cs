namespace ISXDESInterface
{
    /// <summary>
    /// An encryption plug-in that SXDES loads from its Plugins folder.
    /// </summary>
    public interface ISXDES
    {
        string Id { get; }
        string Name { get; }
        void Init();
        void Encry(string data);
        void Dencry(string data);
    }
}
