namespace RALDADOR.My
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0"), global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
	internal sealed class MySettings : global::System.Configuration.ApplicationSettingsBase
	{

        private static bool addedHandler;

        private static global::System.Object addedHandlerLockObject = new object();

        private static MySettings defaultInstance = ((MySettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new MySettings())));
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		private static void AutoSaveSettings(global::System.Object sender, global::System.EventArgs e)
		{
			if (global::RALDADOR.My.MyProject.Application.SaveMySettingsOnExit)
			{
				global::RALDADOR.My.MySettingsProperty.Settings.Save();
			}
		}

		public static MySettings Default
		{
			get
			{

                if (!addedHandler)
                {

                    lock (addedHandlerLockObject)
                    {
                        if (!addedHandler)
                        {
                            global::RALDADOR.My.MyProject.Application.Shutdown += AutoSaveSettings;
                            addedHandler = true;
                        }
                    }

                }
				return defaultInstance;
			}
		}
	}
}

namespace RALDADOR.My
{
	[global::Microsoft.VisualBasic.HideModuleName(), global::System.Diagnostics.DebuggerNonUserCode(), global::Microsoft.VisualBasic.CompilerServices.StandardModule()]
	internal sealed class MySettingsProperty
	{
		[global::System.ComponentModel.Design.HelpKeywordAttribute("My.Settings")]
		internal static global::RALDADOR.My.MySettings Settings
		{
			get
			{
				return global::RALDADOR.My.MySettings.Default;
			}
		}
	}
}
