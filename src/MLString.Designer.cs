using System.Text;
using MlRuntime;
using Microsoft.VisualBasic.CompilerServices;

namespace RALDADOR
{
    [global::Microsoft.VisualBasic.CompilerServices.StandardModule()]
    internal sealed class MLString
    {

        private static string RootNamespace;

        private static global::System.Resources.ResourceManager ResMgr;

        static MLString()
        {
            RootNamespace = "RALDADOR";
            SupportedCultures = new string[2] { "el", "en" };
            if (RootNamespace.Length > 0)
            {
                ResMgr = new global::System.Resources.ResourceManager(RootNamespace + ".MultiLang", global::System.Reflection.Assembly.GetExecutingAssembly());
            }
            else
            {
                ResMgr = new global::System.Resources.ResourceManager("MultiLang", global::System.Reflection.Assembly.GetExecutingAssembly());
            }
        }

        public static void ml_UseCulture(global::System.Globalization.CultureInfo ci)
        {
            global::System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
        }

        public static string ml_string(int StringID, string Text = "")
        {
            return ml_resource(StringID);
        }

        public static string ml_resource(int StringID)
        {
            return ResMgr.GetString("_" + StringID.ToString());
        }

        public static string[] SupportedCultures;
    }
}
