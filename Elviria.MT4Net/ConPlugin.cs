/*
 * Exposes a native plugin record through typed properties that read and write fixed byte offsets
 * of the block m_con_plugin points at. Info hands out a PluginInfo over part of the same block.
 * Dispose, whether called directly or from the finalizer, frees the block only when this wrapper
 * owns it.
 */
using MT4;
using System;
using System.Runtime.ExceptionServices;
using static Elviria.MT4Net.Module1;
namespace Elviria.MT4Net
{
	public class ConPlugin : IDisposable
	{
		private unsafe MT4.ConPlugin* m_con_plugin = null;

		/// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
		private bool m_owner;

		public unsafe ConPlugin(MT4.ConPlugin* record, bool owner = true)
		{
			m_con_plugin = record;
			m_owner = owner;
		}
		public unsafe PluginInfo Info
		{
			get
			{
				// The PluginInfo starts 256 bytes into this block and is built with owner false,
				// so it frees nothing and must not be used after this record is freed.
				return new PluginInfo((MT4.PluginInfo*)((IntPtr)m_con_plugin + 256), false);
			}
		}

		public unsafe bool Enabled
		{
			get
			{
				// Any nonzero int reads as true, and the setter stores exactly 1 or 0.
				return *(int*)((IntPtr)m_con_plugin + 644) != 0;
			}
			set
			{
				*(int*)((IntPtr)m_con_plugin + 644) = (value ? 1 : 0);
			}
		}

		public unsafe bool Configurable
		{
			get
			{
				return *(int*)((IntPtr)m_con_plugin + 648) != 0;
			}
			set
			{
				*(int*)((IntPtr)m_con_plugin + 648) = (value ? 1 : 0);
			}
		}

		public unsafe bool ManagerAccess
		{
			get
			{
				return *(int*)((IntPtr)m_con_plugin + 652) != 0;
			}
			set
			{
				*(int*)((IntPtr)m_con_plugin + 652) = (value ? 1 : 0);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing) {
				if (m_owner)
					delete(m_con_plugin);
				m_con_plugin = null;
			}
			else {
				if (m_owner)
					delete(m_con_plugin);
				m_con_plugin = null;
			}
		}

		/// <summary>Dispose the wrapper</summary>
		public void Dispose() 
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		public unsafe MT4.ConPlugin* ToAPI()
		{
			return m_con_plugin;
		}

		~ConPlugin()
		{
			Dispose(false);
		}
	}
}
