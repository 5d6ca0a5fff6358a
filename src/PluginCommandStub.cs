using Jacobi.Vst.Framework;
using Jacobi.Vst.Framework.Plugin;

namespace Aleator
{
	/// <summary>
	/// The public class that VST.NET's host bridge calls when the host loads the plug-in.
	/// </summary>
	public class PluginCommandStub : StdPluginCommandStub
	{
		protected override IVstPlugin CreatePluginInstance()
		{
			return new Plugin();
		}
	}
}
