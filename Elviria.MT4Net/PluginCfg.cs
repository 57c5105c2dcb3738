using MT4;
using System;
using System.Runtime.ExceptionServices;
using static Elviria.MT4Net.Module1;
namespace Elviria.MT4Net
{
	/// <summary>
	/// Exposes no fields here; it only frees the native pointer on disposal when it owns it.
	/// </summary>
	public class PluginCfg : IDisposable
	{
		private unsafe MT4.PluginCfg* m_plugin = null;

		/// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
		private bool m_owner;

		public unsafe PluginCfg(MT4.PluginCfg* record, bool owner = true)
		{
			m_plugin = record;
			m_owner = owner;
		}
		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing) {
				// Array elements are built from interior pointers of a PluginCfgArray block, which
				// they do not own, so their disposal frees nothing.
				if (m_owner)
					delete(m_plugin);
				m_plugin = null;
			}
			else {
				if (m_owner)
					delete(m_plugin);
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
