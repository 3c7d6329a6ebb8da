namespace RALDADOR.My
{
    // The part of Visual Basic's My namespace that the C# compiler does not generate.
    internal static class MyProject
    {
        private static readonly MyApplication m_Application = new MyApplication();

        internal static MyApplication Application
        {
            get
            {
                return m_Application;
            }
        }
    }

    // SaveMySettingsOnExit and the Shutdown event come from WindowsFormsApplicationBase.
    internal class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
    {
    }
}
