namespace JalroMex.Properties
{
    /// <summary>
    /// Acesso aos recursos do programa (as imagens das caixas de check do Browse).
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("JalroMex.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap on
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("on"); }
        }

        internal static System.Drawing.Bitmap off
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("off"); }
        }
    }
}
