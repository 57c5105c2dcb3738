using MT4;
using System;
using System.Runtime.ExceptionServices;
using static Elviria.MT4Net.Module1;
namespace Elviria.MT4Net
{
	/// <summary>
	/// Exposes no fields here; it is only an owner of a native pointer that it frees on disposal.
	/// </summary>
	public class PluginCfg : IDisposable
	{
		private unsafe MT4.PluginCfg* m_plugin = null;

		public unsafe PluginCfg(MT4.PluginCfg* record)
		{
			m_plugin = record;
		}
		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing) {
				// Array elements are built from interior pointers of a PluginCfgArray block, and
				// disposal deletes that pointer here too.
				delete((void*)m_plugin);
				m_plugin = null;
			}
			else {
				delete((void*)m_plugin);
				m_plugin = null;
			}
		}

		/// <summary>Dispose the wrapper</summary>
		public void Dispose() 
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		public unsafe MT4.PluginCfg* ToAPI()
		{
			return m_plugin;
		}

		~PluginCfg()
		{
			Dispose(false);
		}
	}
}
