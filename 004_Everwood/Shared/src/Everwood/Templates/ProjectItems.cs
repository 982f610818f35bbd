namespace Everwood.Templates
{
    public enum TemplateItemType
    {
        Folder,
        File
    }

    /// <summary>
    /// An item of a template. Path is the relative folder that holds it, empty for the top level.
    /// </summary>
    public interface IProjectItem
    {
        TemplateItemType ItemType { get; }
        string Path { get; }
        string Name { get; }
    }

    public interface IFolderItem : IProjectItem
    {
    }

    public interface IContentItem : IProjectItem
    {
        byte[] Contents { get; }
    }
}
