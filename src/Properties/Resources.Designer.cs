namespace ArchiveViewer.Properties
{
    /// <summary>
    /// Класс ресурсов программы (Properties/Resources.resx)
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("ArchiveViewer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap preview_background
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("preview_background"); }
        }

        internal static System.Drawing.Bitmap wait0
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("wait0"); }
        }
    }
}
