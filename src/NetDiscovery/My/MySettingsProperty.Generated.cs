/*
 * Exposes the shared default MySettings instance through a static Settings property;
 * StandardModule lets Visual Basic callers use Settings without naming this class.
 */
namespace NetDiscovery.My
{
    
    
    [global::Microsoft.VisualBasic.CompilerServices.StandardModuleAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::Microsoft.VisualBasic.HideModuleName()]
    internal sealed class MySettingsProperty
    {
		[global::System.ComponentModel.Design.HelpKeywordAttribute("My.Settings")]
		internal static global::NetDiscovery.My.MySettings Settings {
			get {
				return global::NetDiscovery.My.MySettings.Default;
			}
		}
	}
}
