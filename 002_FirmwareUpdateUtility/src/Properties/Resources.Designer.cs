namespace FWUpdate.Properties
{
    /// <summary>
    /// Strongly typed access to Properties/Resources.resx: the pictures Form1 shows.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("FWUpdate.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap update
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("update"); }
        }

        internal static global::System.Drawing.Bitmap FAIL
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("FAIL"); }
        }
    }
}
