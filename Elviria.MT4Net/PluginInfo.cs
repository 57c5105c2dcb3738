using MT4;
using System;
using System.Runtime.ExceptionServices;
using static Elviria.MT4Net.Module1;
namespace Elviria.MT4Net
{
	public class PluginInfo : IDisposable
	{
		private unsafe MT4.PluginInfo* m_plugin_info = null;

		/// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
		private bool m_owner;

		public unsafe PluginInfo(MT4.PluginInfo* record, bool owner = true)
		{
			m_plugin_info = record;
			m_owner = owner;
		}
		public unsafe uint Version
		{
			get
			{
				// Reinterpreted as uint with no overflow check, so the full 32-bit range
				// round-trips.
				return (unchecked((uint)(*(int*)((IntPtr)m_plugin_info + 128))));
			}
			set
			{
				*(int*)((IntPtr)m_plugin_info + 128) = (int)value;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing) {
				// A wrapper from ConPlugin.Info points inside a larger block and frees nothing.
				if (m_owner)
					delete(m_plugin_info);
				m_plugin_info = null;
			}
			else {
				if (m_owner)
					delete(m_plugin_info);
				m_plugin_info = null;
			}
		}

		/// <summary>Dispose the wrapper</summary>
		public void Dispose() 
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		public unsafe MT4.PluginInfo* ToAPI()
		{
			return m_plugin_info;
		}

		~PluginInfo()
		{
			Dispose(false);
		}
	}
}
