namespace Everwood.Tests.VisualStudio
{
    /// <summary>
    /// The tests of this folder run alone: they close every open form and make the Visual Studio
    /// services the IDE services instance.
    /// </summary>
    [Xunit.CollectionDefinition("VisualStudio", DisableParallelization = true)]
    public class VisualStudioCollection
    {
    }
}
