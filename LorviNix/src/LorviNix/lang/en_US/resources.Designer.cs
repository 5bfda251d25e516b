namespace LorviNix.lang.en_US
{
    using System.Resources;

    /// <summary>
    /// The en_US strings, found by LangResourceManager through its type name and this static
    /// ResourceManager.
    /// </summary>
    internal class resources
    {
        private static ResourceManager resourceMan;

        internal resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("LorviNix.lang.en_US.resources", typeof(resources).Assembly);
                return resourceMan;
            }
        }
    }
}
