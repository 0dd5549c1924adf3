using System.Drawing;

namespace DescargaSAT33.My.Resources
{
    /// <summary>
    /// The images shipped with the program, embedded beside this class.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap sat24 { get { return Imagen("sat24.png"); } }

        internal static Bitmap data3e_24 { get { return Imagen("data3e_24.png"); } }

        internal static Bitmap sym28c_24 { get { return Imagen("sym28c_24.png"); } }

        private static Bitmap Imagen(string nombre)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream(nombre));
        }
    }
}
